using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static Example.Build;
using static Example.Shapes;

namespace Example
{
    /// <summary>
    /// Blank placeholder maps. A map is a NavMeshSurface root (with a "CraftSurface" child) holding
    /// its LevelStages in order, then a "Finish" with the Podium. Each stage is a 16 x 18 ground box
    /// on the Ground layer with a SpawnArea (the brick grid's corners), "SpawnPlaces" and CraftableBridges
    /// that cross a 10-unit gap to the next stage: ten CraftPieces (a walkable slab on the Craft
    /// layer, a trigger, a hidden "Model" and a blocker wall) over a ground base, the door trigger
    /// at the end and the NavMeshLinks. The first stage takes every racer; a later one as many as
    /// bridges lead into it (its inputCraftablesCount), so once they are all taken the racers left
    /// behind are blocked. Passing the last stage's bridge wins.
    /// </summary>
    public static class LevelMaps
    {
        public const float StageLength = 18f;
        public const float StageWidth = 16f;
        public const int BridgePieces = 10;
        public const float StageSpacing = StageLength + BridgePieces;

        public enum Device { Trampoline, Ladder, Elevator, Slide }

        /// <summary>
        /// A common (or challenge) map: stages of 4 racers with "bridges" bridges each, optionally a
        /// Dummy on the last stage, and devices: a Trampoline or an Elevator from the first stage to
        /// the second, a Slide on the second stage just past the first bridge's door, and a Ladder
        /// from the second stage to the third.
        /// </summary>
        public static GameObject Common(string name, int stages, int bridges, bool dummy = false, params Device[] devices) => Prefab(name, go =>
        {
            Root(go);
            for (int i = 0; i < stages; i++)
            {
                var stage = Stage(go, i, 4, i == 0 ? 4 : bridges, bridges, dummy && i == stages - 1);
                if (i == 0 && devices.Contains(Device.Trampoline)) Trampoline(stage);
                if (i == 1 && devices.Contains(Device.Ladder)) Ladder(stage);
                if (i == 0 && devices.Contains(Device.Elevator)) Elevator(stage);
                if (i == 1 && devices.Contains(Device.Slide)) Slide(stage, new Vector3(-4f, 0, 0));
            }
            Finish(go, stages);
        });

        /// <summary>A bonus map: the player alone on one stage of gem bricks, against LevelTimeController's clock.</summary>
        public static GameObject Bonus(string name) => Prefab(name, go =>
        {
            Root(go);
            Stage(go, 0, 1, 1, 1, false);
            Finish(go, 1);
        });

        static void Root(GameObject go)
        {
            go.AddComponent<NavMeshSurface>();
            Obj("CraftSurface", go, typeof(NavMeshSurface));
        }

        /// <summary>
        /// One LevelStage: its ground, the spawn grid corners (child 0 top-left, 1 top-right, 2
        /// bottom-left, with z growing "down" the stage), one spawn place per racer at the near
        /// edge (a revive picks one), its bridges at the far edge, and the racers it takes.
        /// </summary>
        static GameObject Stage(GameObject map, int index, int racers, int entries, int bridges, bool dummy)
        {
            var stage = At("Stage" + index, map, new Vector3(0, 0, index * StageSpacing));
            var ground = At("Ground", stage, Vector3.zero, Ground);
            Box(ground, new Vector3(0, -0.5f, StageLength / 2), new Vector3(StageWidth, 1f, StageLength));

            var area = At("SpawnArea", stage, Vector3.zero);
            area.AddComponent<SpawnArea>();
            var vertices = Obj("Vertices", area);
            At("TopLeft", vertices, new Vector3(-6f, 0, 3f));
            At("TopRight", vertices, new Vector3(6f, 0, 3f));
            At("BottomLeft", vertices, new Vector3(-6f, 0, 13f));

            var spawns = At("SpawnPlaces", stage, Vector3.zero);
            for (int i = 0; i < racers; i++)
            {
                At("SpawnPlace" + i, spawns, new Vector3((i - (racers - 1) / 2f) * 2f, 0, 1f));
            }
            if (dummy) At("DummyPlace", stage, new Vector3(0, 0, 15.5f));

            for (int i = 0; i < bridges; i++)
            {
                float x = bridges == 1 ? 0f : (i - (bridges - 1) / 2f) * 8f;
                Bridge(stage, "Bridge" + i, new Vector3(x, 0, StageLength));
            }
            Add<LevelStage>(stage, ("inputCraftablesCount", entries), ("outputCraftablesCount", bridges));
            return stage;
        }

        /// <summary>A one-shot Trampoline in a far corner of the stage: its trigger jumps the player to "LandPoint" on the next stage.</summary>
        static void Trampoline(GameObject stage)
        {
            var go = At("Trampoline", stage, new Vector3(6f, 0, StageLength - 2f));
            Box(go, new Vector3(0, 0.25f, 0), new Vector3(2f, 0.5f, 2f), true);
            Mesh("Model", go, new Vector3(0, 0.1f, 0), new Vector3(2f, 0.2f, 2f), Assets.Material("Trampoline"));
            At("LandPoint", go, new Vector3(0, 0, BridgePieces + 4f));
            go.AddComponent<Animator>();
            Add<Trampoline>(go, ("stageChangeCount", 1));
        }

        public const float DeviceHeight = 5f;

        /// <summary>
        /// A Ladder: a CraftableBridge of five rungs up the far edge of the stage, that rivals do not
        /// take. The Ladder's trigger stands at its foot, above and in front of the way the climber's
        /// craftor goes, so that only the door at the top passes it; the door reaches down to the last
        /// rung, where a climber whose last brick built it stops; the closing "FinalBlock" starts off.
        /// The top opens onto a high walkway over the gap, off which the runner drops to the next stage.
        /// </summary>
        static void Ladder(GameObject stage)
        {
            var go = At("Ladder", stage, new Vector3(-6.5f, 0, StageLength));
            Box(go, new Vector3(0, 1.6f, -1.35f), new Vector3(2f, 0.8f, 0.7f), true);
            var pieceMaterial = Assets.Material("CraftPiece");
            var pieces = At("Pieces", go, Vector3.zero);
            for (int i = 0; i < DeviceHeight; i++)
            {
                var piece = At("Rung" + i, pieces, new Vector3(0, i, 0), Craft);
                Box(piece, new Vector3(0, 0.5f, -0.5f), new Vector3(2f, 1f, 1.2f), true);
                var model = Mesh("Model", piece, new Vector3(0, 0.5f, 0), new Vector3(2f, 0.1f, 0.1f), pieceMaterial, Craft);
                var blocker = Box(At("Blocker", piece, Vector3.zero), new Vector3(0, 0.5f, 0.1f), new Vector3(2f, 1f, 0.1f));
                Add<CraftPiece>(piece, ("blocker", blocker), ("model", model.transform));
            }
            var finalBlock = Box(At("FinalBlock", go, Vector3.zero), new Vector3(0, 1f, -1.6f), new Vector3(2f, 2f, 0.1f));
            finalBlock.enabled = false;
            var end = At("End", go, new Vector3(0, DeviceHeight, 0));
            var door = At("Door", go, new Vector3(0, DeviceHeight, 0));
            Box(door, new Vector3(0, -0.3f, -0.5f), new Vector3(2f, 0.6f, 1.2f), true);
            var left = At("DoorLeft", door, new Vector3(-0.5f, 1f, 0));
            var right = At("DoorRight", door, new Vector3(0.5f, 1f, 0));
            var startLink = At("StartLink", go, Vector3.zero).AddComponent<NavMeshLink>();
            var endLink = At("EndLink", go, end.transform.localPosition).AddComponent<NavMeshLink>();
            Add<CraftableBridge>(go, ("start", go.transform), ("end", end.transform), ("endGateDoorLeft", left.transform),
                ("endGateDoorRight", right.transform), ("coloredMeshes", new List<MeshRenderer>()), ("startLink", startLink),
                ("endLink", endLink), ("piecesParent", pieces.transform), ("nonPlayersCanPass", false));
            Add<Ladder>(go, ("finalBlock", finalBlock));
            Walkway(stage, new Vector3(-6.5f, 0, StageLength));
        }

        /// <summary>
        /// An Elevator near the far edge of the stage: a tall trigger over its shaft, a "Base" platform
        /// (ground) that rides to "End", the doors, and the blocker that keeps the top exit shut until
        /// the platform has arrived; the exit leads onto a high walkway over the gap.
        /// </summary>
        static void Elevator(GameObject stage)
        {
            var go = At("Elevator", stage, new Vector3(6.5f, 0, StageLength - 2.5f));
            Box(go, new Vector3(0, DeviceHeight / 2 + 0.5f, 0), new Vector3(2f, DeviceHeight + 1f, 2f), true);
            var basePart = At("Base", go, Vector3.zero, Ground);
            Box(basePart, new Vector3(0, -0.1f, 0), new Vector3(2f, 0.2f, 2f));
            var end = At("End", go, new Vector3(0, DeviceHeight, 0));
            var doorMaterial = Assets.Material("Door");
            var startDoor = Mesh("StartDoor", go, new Vector3(0, 1f, -1f), new Vector3(2f, 2f, 0.1f), doorMaterial).transform;
            startDoor.localScale = new Vector3(0, 2f, 0.1f);
            var endDoor = Mesh("EndDoor", go, new Vector3(0, DeviceHeight + 1f, 1f), new Vector3(2f, 2f, 0.1f), doorMaterial).transform;
            var blocker = Box(At("Blocker", go, Vector3.zero), new Vector3(0, DeviceHeight + 1f, 1.1f), new Vector3(2f, 2f, 0.1f));
            Add<Elevator>(go, ("startDoor", startDoor), ("endDoor", endDoor), ("end", end.transform), ("basePart", basePart.transform),
                ("stageChangeCount", 1), ("blocker", blocker));
            Walkway(stage, new Vector3(6.5f, 0, StageLength - 1.5f));
        }

        /// <summary>A ground strip at DeviceHeight from "from" over the gap to the next stage's edge.</summary>
        static void Walkway(GameObject stage, Vector3 from)
        {
            float length = StageSpacing - from.z;
            var go = At("Walkway", stage, from, Ground);
            Box(go, new Vector3(0, DeviceHeight - 0.25f, length / 2), new Vector3(2f, 0.5f, length));
        }

        /// <summary>
        /// A one-shot Slide at the near edge of a stage, where a bridge's door sets the runner down:
        /// its trigger hands the runner to the SplineFollower, which rides 5 units on and calls
        /// Slide.OnComplete at its end, as the inspector binds it.
        /// </summary>
        static void Slide(GameObject stage, Vector3 position)
        {
            var go = At("Slide", stage, position);
            Box(go, new Vector3(0, 1f, 1f), new Vector3(2f, 2f, 1f), true);
            var follower = At("Follower", go, new Vector3(0, 0, 1f)).AddComponent<Dreamteck.Splines.SplineFollower>();
            follower.followDuration = 1f;
            follower.followSpeed = 5f;
            var slide = Add<Slide>(go, ("follower", follower));
            follower.onEndReached.AddListener(slide.OnComplete);
        }

        /// <summary>A CraftableBridge from a stage's far edge (its pivot) 10 units forward to the next ground.</summary>
        static void Bridge(GameObject stage, string name, Vector3 position)
        {
            var go = At(name, stage, position);
            var start = At("Start", go, Vector3.zero);
            var end = At("End", go, new Vector3(0, 0, BridgePieces));
            // Outside the bridge: the craftor takes any collider under a bridge but not under a piece for its door.
            var baseGround = At(name + "Base", stage, position, Ground);
            Box(baseGround, new Vector3(0, -0.6f, BridgePieces / 2f), new Vector3(2f, 1f, BridgePieces));

            var pieceMaterial = Assets.Material("CraftPiece");
            var pieces = At("Pieces", go, Vector3.zero);
            for (int i = 0; i < BridgePieces; i++)
            {
                var piece = At("Piece" + i, pieces, new Vector3(0, 0, i), Craft);
                Box(piece, new Vector3(0, -0.05f, 0.5f), new Vector3(2f, 0.1f, 1f));
                Box(piece, new Vector3(0, 0.5f, 0.5f), new Vector3(2f, 1f, 1f), true);
                var model = Mesh("Model", piece, new Vector3(0, -0.05f, 0.5f), new Vector3(2f, 0.1f, 1f), pieceMaterial, Craft);
                var blocker = At("Blocker", piece, Vector3.zero);
                var wall = Box(blocker, new Vector3(0, 1f, 0), new Vector3(2f, 2f, 0.1f));
                Add<CraftPiece>(piece, ("blocker", wall), ("model", model.transform));
            }

            var door = At("Door", go, new Vector3(0, 0, BridgePieces));
            Box(door, new Vector3(0, 1f, 0.25f), new Vector3(2f, 2f, 0.5f), true);
            var doorMaterial = Assets.Material("Door");
            var left = Mesh("DoorLeft", door, new Vector3(-0.5f, 1f, 0), new Vector3(1f, 2f, 0.1f), doorMaterial);
            var right = Mesh("DoorRight", door, new Vector3(0.5f, 1f, 0), new Vector3(1f, 2f, 0.1f), doorMaterial);
            var frame = Mesh("Frame", door, new Vector3(0, 2.2f, 0), new Vector3(2.4f, 0.4f, 0.2f), Assets.Material("DoorFrame"));

            var startLink = At("StartLink", go, Vector3.zero).AddComponent<NavMeshLink>();
            var endLink = At("EndLink", go, new Vector3(0, 0, BridgePieces)).AddComponent<NavMeshLink>();
            Add<CraftableBridge>(go, ("start", start.transform), ("end", end.transform),
                ("endGateDoorLeft", left.transform), ("endGateDoorRight", right.transform),
                ("coloredMeshes", new List<MeshRenderer> { frame }), ("startLink", startLink), ("endLink", endLink),
                ("piecesParent", pieces.transform));
        }

        /// <summary>The ground past the last bridge, with the Podium and its three rank spots.</summary>
        static void Finish(GameObject map, int stages)
        {
            var finish = At("Finish", map, new Vector3(0, 0, stages * StageSpacing));
            var ground = At("Ground", finish, Vector3.zero, Ground);
            Box(ground, new Vector3(0, -0.5f, 6f), new Vector3(StageWidth, 1f, 12f));
            var podium = At("Podium", finish, new Vector3(0, 0, 6f));
            var ranks = new[]
            {
                At("Rank1", podium, new Vector3(0, 1f, 0)).transform,
                At("Rank2", podium, new Vector3(-2f, 0.6f, 0)).transform,
                At("Rank3", podium, new Vector3(2f, 0.3f, 0)).transform,
            };
            var confetti = new[] { Particles("ConfettiLeft", podium, new Vector3(-3f, 0, 0)), Particles("ConfettiRight", podium, new Vector3(3f, 0, 0)) };
            foreach (var particles in confetti) particles.gameObject.SetActive(false);
            Add<Podium>(podium, ("ranks", ranks), ("confettiParticles", confetti));
        }
    }
}
