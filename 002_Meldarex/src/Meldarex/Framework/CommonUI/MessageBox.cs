/*
 * A dismissable popup: ShowMessage writes text into its Box/Text label, and both Hide and the back
 * button close it through UiManagerBase.main.
 */
using Meldarex.Framework.CommonUI;
using DG.Tweening;
using Malee.List;
using TMPro;

namespace Meldarex.Framework.CommonUI {
    public class MessageBox : UiElement {
        public void ShowMessage(string message) {
            TextMeshProUGUI text = transform.Find("Box").Find("Text").GetComponent<TextMeshProUGUI>();
            text.text = message;
        }

        public void Hide() {
            UiManagerBase.main.Hide<MessageBox>();
        }

        /// <summary>
        /// Always consumes the back press after closing the popup.
        /// </summary>
        override public bool HandleBackButton() {
            Hide();
            return true;
        }
    }

}
