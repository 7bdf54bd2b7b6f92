/// <summary>
/// A popup that slides in, takes a code the player types, checks it locally and sends it to the
/// server. RefreshView plays the tween forward and points the blocker at OnCloseClick. OnCloseClick
/// plays the tween backward and only returns to the last page once it finishes. OnConfirm shows a
/// dialog instead of sending when the code is empty or too short.
/// </summary>
public class BindCodePage : GameCore.View {
    // Fields
        public UIInput uiInput;
        public TweenPosition tweenPosition;
        public UILabel diamond;

    // Properties
        public override bool FullScreen {
            get {
                return false;
            }
        }

    // Methods
        private void Awake() {
            Single<GameCore.Utility>.Instance.InitUIInput(uiInput, Localization.Get(4344), 0);
            // Resetting here and in OnDisable makes each opening start from the tween's starting
            // position.
            tweenPosition.ResetToOriginer();
        }

        private void Start() {
        }

        private void Update() {
        }

        private void OnDisable() {
            tweenPosition.ResetToOriginer();
        }

        public override void RefreshView() {
            Blocker.Instance.SetCallback(new GameCore.CallBack(OnCloseClick));
            // Clears a handler left by an earlier OnCloseClick, so playing forward does not jump
            // back to the last page.
            tweenPosition.onFinished.Clear();
            tweenPosition.Play(true);
            diamond.text = StaticDatar.GetSingle().m_base_dic.GetElement("BindAward").val;
        }

        public void OnCloseClick() {
            EventDelegate.Set(tweenPosition.onFinished, () => {
                Single<GameCore.UIHandler>.Instance.ShowLastPage();
            });
            tweenPosition.Play(false);
        }

        public void OnConfirm() {
            string code = uiInput.value;
            if (string.IsNullOrEmpty(code)) {
                Single<GameCore.UIHandler>.Instance.ShowDialog(GameCore.DialogStyle.DS_ConfirmOnly, string.Empty, 4116);
                return;
            }
            // Length comes from Utility.GetLength, not string.Length; a code measuring 7 shows
            // dialog 4388 and sends nothing.
            if (GameCore.Utility.GetLength(code) < 8) {
                Single<GameCore.UIHandler>.Instance.ShowDialog(GameCore.DialogStyle.DS_ConfirmOnly, string.Empty, 4388);
                return;
            }
            NetworkFrame.NetworkArgument argument = new NetworkFrame.NetworkArgument();
            argument.AddParam("$id", (string)GameCore.GameInfo.Cookie);
            argument.AddParam("key", code);
            NetworkFrame.NetworkHandler.Instance.Request(302007u, argument, new NetworkFrame.NetworkCallback(ReceiveTaskSuc));
        }

        private void ReceiveTaskSuc(uint msgId, object msg) {
            NetworkFrame.NetMsg netMsg = msg as NetworkFrame.NetMsg;
            // The page does not close itself here; the reply's cache goes to the shared user-data
            // sync.
            GameCore.GameInfo.SyncUserDataAndShow(netMsg.cache, true, string.Empty);
        }
}
