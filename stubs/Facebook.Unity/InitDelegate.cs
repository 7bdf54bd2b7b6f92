// Stand-in for the Facebook SDK's init callback type (the vendor SDK is not rebuilt).
namespace Facebook.Unity
{
    public delegate void InitDelegate();
}
