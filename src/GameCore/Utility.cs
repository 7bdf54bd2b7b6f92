namespace GameCore
{
    public class Utility
    {
        /// <summary>
        /// Clears the input and shows text as its hint.
        /// </summary>
        public void InitUIInput(UIInput input, string text, int value)
        {
            input.defaultText = text;
            input.value = string.Empty;
        }

        public static int GetLength(string text)
        {
            return text == null ? 0 : text.Length;
        }
    }
}
