using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>Slots on the wheel, 45 degrees each; RouletteConfig lists one prize per slot.</summary>
        const int RouletteSlots = 8;

        /// <summary>
        /// RouletteMenu: the wheel (Roulette/Parts with one RoulettePart per prize, then the
        /// rotation Effects; Roulette/Base/ParticleSystem is the halo), the spin buttons and the clock.
        /// </summary>
        static void BuildRouletteMenu(Transform canvas)
        {
            var menu = Menu<RouletteMenu>("RouletteMenu", canvas);
            var m = menu.transform;

            var wheel = Group("Roulette", m).transform;
            Obj("ParticleSystem", UiObj("Base", wheel).transform, typeof(ParticleSystem));
            var parts = UiObj("Parts", wheel).transform;
            for (int i = 0; i < RouletteSlots; i++)
            {
                var part = UiObj("Part" + i, parts, typeof(RoulettePart)).transform;
                Inactive(Image("UsedOverlay", part).gameObject);
                var gem = UiObj("Gem", part).transform;
                Image("Icon", gem);
                Text("Count", gem);
                UiObj("Item", Inactive(UiObj("Skin", part)).transform);
            }
            Group("Effects", parts);

            Button("SpinButton", m, menu.OnSpinPressed);
            Button("ExtraSpinButton", m, menu.OnExtraSpinPressed);
            Clock("Time", m);
            Button("BackButton", m, menu.OnBackPressed);
            PrizeEffects(m);
        }

        /// <summary>
        /// ProgressSkinsMenu: the bar, the panel with the halo, the check mark and Item, whose first
        /// child is the box the next special skin is fitted to and whose material is the clipping
        /// UI material the skin's copies are made from.
        /// </summary>
        static void BuildProgressSkinsMenu(Transform canvas)
        {
            var menu = Menu<ProgressSkinsMenu>("ProgressSkinsMenu", canvas);
            var m = menu.transform;

            Animated(Text("Title", m, "NEW SKIN").gameObject);
            var bar = UiObj("Bar", m).transform;
            Image("Fill", UiObj("FillParent", bar).transform);
            Text("Text", bar);

            var panel = UiObj("Panel", m).transform;
            Animated(Image("Halo", panel).gameObject);
            Animated(Image("CheckMark", panel).gameObject);
            var item = UiObj("Item", UiObj("ItemParent", panel).transform).transform;
            var box = SizeHelper("Placeholder", item, 200f);
            box.GetComponent<MeshRenderer>().sharedMaterial = Assets.Material("SkinUiClip");

            Animated(Button("NextButton", m, menu.OnNextPressed).gameObject);
            Animated(Button("ClaimButton", m, menu.OnClaimPressed).gameObject);
            Button("DeclineButton", m, menu.OnDeclinePressed);
        }
    }
}
