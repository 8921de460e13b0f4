/*
 * Declares an empty UiElement subclass that adds no members or behavior.
 */
using Meldarex.Framework.CommonUI;
using DG.Tweening;
using Malee.List;

namespace Meldarex.Framework.CommonUI {
	public class BonusLevelGroup : UiElement {

	}
}
