using Meldarex.Framework.CommonUI;
using Meldarex.Framework.Core;
using Meldarex.Framework.Core.Audio;
using Meldarex.Framework.ChestRoom;
using Meldarex.Framework.Daily;
using Meldarex.Framework.LevelData;
using Meldarex.Framework.Progression;
using Meldarex.Framework.Skins;
using DG.Tweening;
using Malee.List;
using Ui = Meldarex.Framework.CommonUI.Ui;

namespace Meldarex.Framework.CommonUI {
	/// <summary>
	/// Declares no members of its own, so all of its behaviour comes from UiElement.
	/// </summary>
	public class BonusLevelGroup : UiElement {

	}
}
