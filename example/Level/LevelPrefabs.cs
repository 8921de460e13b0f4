using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using static Example.Build;
using static Example.Shapes;

namespace Example
{
    /// <summary>
    /// The prefabs of LevelPool, in the order of Pool.Objects, and the skins-menu stickman. A racer
    /// has its Character, a RagdollController, a kinematic body for its trigger children, the
    /// collector and craftor triggers, the name, knockout stars and particles, and under "Model" one
    /// CharacterModel per character skin, each with an Animator over named bones.
    /// </summary>
    public static class LevelPrefabs
    {
        /// <summary>LevelPool's entries, indexed by Pool.Objects.</summary>
        public static PooledPrefab[] Pool(string[] characterIds)
        {
            return new[]
            {
                Pooled(Gem(), 1),
                Pooled(Key(), 1),
                Pooled(Racer("Player", characterIds, true), 1),
                Pooled(Racer("NonPlayer", characterIds, false), 1),
                Pooled(Brick(false), 10),
                Pooled(Brick(true), 1),
                Pooled(Island(), 1),
                Pooled(Building(), 1),
                Pooled(Dummy(), 1),
                Pooled(PowerUp(), 1),
            };
        }

        //======================================================================
        // Racers
        //======================================================================

        /// <summary>The player (CharacterController, NavMeshObstacle) or a rival (NavMeshAgent).</summary>
        public static GameObject Racer(string name, string[] characterIds, bool player) => Prefab(name, go =>
        {
            go.AddComponent<ReusableObject>();
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
            if (player)
            {
                var controller = go.AddComponent<CharacterController>();
                controller.center = new Vector3(0, 1f, 0);
                controller.radius = 0.35f;
                controller.height = 2f;
                go.AddComponent<NavMeshObstacle>();
            }
            else
            {
                var agent = go.AddComponent<NavMeshAgent>();
                agent.speed = 5f;
                agent.angularSpeed = 720f;
            }

            var material = Assets.Material("Character");
            var models = Models(go, characterIds, material);

            var collector = At("Collector", go, Vector3.zero);
            var reach = collector.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.center = new Vector3(0, 0.5f, 0);
            reach.radius = 0.6f;
            collector.AddComponent<CharacterCollector>();

            var craftor = At("Craftor", go, Vector3.zero);
            Box(craftor, new Vector3(0, 0.25f, 0), new Vector3(0.3f, 0.5f, 0.3f), true);
            craftor.AddComponent<CharacterCraftor>();

            var nameTransform = At("Name", go, new Vector3(0, 2.6f, 0));
            Obj("Text", nameTransform).AddComponent<TextMeshPro>();

            var stars = At("KnockoutStars", go, new Vector3(0, 2.3f, 0));
            Mesh("Star", stars, Vector3.zero, new Vector3(0.6f, 0.1f, 0.6f), Assets.Material("Stars", new Color(1f, 0.9f, 0.2f)));

            var fields = new List<(string, object)>
            {
                ("nameTransform", nameTransform.transform), ("knockoutStars", stars.transform),
                ("bang", Particles("Bang", go, new Vector3(0, 2f, 0))), ("splashParticle", Particles("Splash", go, Vector3.zero)),
                ("boneLayer", Mask(Shapes.Bone)), ("craftLayer", Mask(Craft)), ("collector", collector.transform),
                ("originalMaterial", material), ("characterModels", models),
            };
            if (player)
            {
                fields.Add(("groundLayer", Mask(Ground)));
                Add<PlayerCharacter>(go, fields.ToArray());
            }
            else
            {
                Add<NonPlayerCharacter>(go, fields.ToArray());
            }
            go.AddComponent<RagdollController>();
        });

        /// <summary>SkinStickman, the figure the skins menu shows far off at x 1000.</summary>
        public static GameObject Stickman(string[] characterIds) => Prefab("SkinStickman", go =>
        {
            var material = Assets.Material("Stickman");
            var models = Models(go, characterIds, material);
            Add<SkinStickman>(go, ("originalMaterial", material), ("characterModels", models));
        });

        /// <summary>"Model" with one CharacterModel per character skin id; only the first is active.</summary>
        static CharacterModel[] Models(GameObject racer, string[] ids, Material material)
        {
            var parent = At("Model", racer, Vector3.zero);
            var models = new CharacterModel[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                models[i] = Model(parent.transform, ids[i], material);
                models[i].gameObject.SetActive(i == 0);
            }
            return models;
        }

        /// <summary>
        /// A humanoid placeholder: the Animator on the model, the bones the code asks for named as
        /// Unity's humanoid bones (GetBoneTransform finds them by name), kinematic rigidbodies with
        /// colliders on the Bone layer, "Headgear" under the Head, the brick stack behind the back.
        /// </summary>
        static CharacterModel Model(Transform parent, string id, Material material)
        {
            var go = At("Character_" + id, parent, Vector3.zero);
            var animator = go.AddComponent<Animator>();
            var skin = At("Body", go, new Vector3(0, 1f, 0));
            skin.transform.localScale = new Vector3(0.6f, 1.8f, 0.4f);
            skin.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { material };
            var collectibles = At("Collectibles", go, new Vector3(0, 0.9f, -0.45f));
            var backup = At("CollectiblesBackup", go, Vector3.zero);

            var hips = Bone("Hips", go.transform, new Vector3(0, 1f, 0), new Vector3(0.4f, 0.3f, 0.3f), 5f);
            var chest = Bone("Chest", hips.transform, new Vector3(0, 0.35f, 0), new Vector3(0.45f, 0.4f, 0.3f), 5f);
            var head = Bone("Head", chest.transform, new Vector3(0, 0.4f, 0), new Vector3(0.35f, 0.35f, 0.35f), 2f);
            At("Headgear", head, new Vector3(0, 0.35f, 0));
            foreach (var side in new[] { "Left", "Right" })
            {
                var leg = Bone(side + "UpperLeg", hips.transform, new Vector3(side == "Left" ? -0.12f : 0.12f, -0.1f, 0), new Vector3(0.15f, 0.85f, 0.15f), 4f);
                var foot = At(side + "Foot", leg, new Vector3(0, -0.85f, 0), Shapes.Bone);
                At(side + "Toes", foot, new Vector3(0, -0.05f, 0.12f), Shapes.Bone);
            }

            return Add<CharacterModel>(go, ("id", id), ("collectiblesParent", collectibles.transform),
                ("collectiblesBackupParent", backup.transform), ("animator", animator));
        }

        /// <summary>
        /// A ragdoll bone: kinematic until the ragdoll takes over, with a box hanging below its pivot;
        /// the masses add up to 20, as for a ragdoll made with Unity's wizard.
        /// </summary>
        static GameObject Bone(string name, Transform parent, Vector3 position, Vector3 size, float mass)
        {
            var go = At(name, parent, position, Shapes.Bone);
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.mass = mass;
            float down = name.Contains("Leg") ? -size.y / 2 : name == "Head" ? size.y / 2 : 0f;
            Box(go, new Vector3(0, down, 0), size);
            return go;
        }

        //======================================================================
        // Pickups and props
        //======================================================================

        /// <summary>A brick: Collectible with its body and trail; the bonus brick also holds a gem.</summary>
        public static GameObject Brick(bool bonus) => Prefab(bonus ? "BonusBrick" : "Brick", go =>
        {
            go.AddComponent<ReusableObject>();
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            go.AddComponent<Collectible>();
            Obj("Trail", go).AddComponent<TrailRenderer>().enabled = false;
            LevelSkins.BuildBlock(Obj("Block", go), Assets.Material("Brick"));
            if (bonus) GemModel(At("Gem", go, new Vector3(0, 0.5f, 0)));
        });

        /// <summary>GemController's children: Model (with Aura) and CollectEffect.</summary>
        static void GemModel(GameObject go)
        {
            var model = Mesh("Model", go, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f), Assets.Material("Gem", new Color(0.3f, 0.9f, 1f)));
            Particles("Aura", model.transform, Vector3.zero);
            Particles("CollectEffect", go, Vector3.zero);
            go.AddComponent<GemController>();
        }

        static GameObject Gem() => Prefab("Gem", go =>
        {
            GemModel(go);
            go.AddComponent<SphereCollider>().isTrigger = true;
        });

        /// <summary>KeyController bobs its "Model"; the trigger lets the player's collector take it.</summary>
        static GameObject Key() => Prefab("Key", go =>
        {
            Mesh("Model", go, new Vector3(0, 0.5f, 0), new Vector3(0.2f, 0.4f, 0.05f), Assets.Material("Key", new Color(1f, 0.8f, 0.2f)));
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0, 0.5f, 0);
            go.AddComponent<KeyController>();
        });

        static GameObject Island() => Prefab("Island", go =>
        {
            go.AddComponent<ReusableObject>();
            Mesh("Model", go, Vector3.zero, new Vector3(6f, 1f, 6f), Assets.Material("Island"));
            go.AddComponent<Island>();
        });

        /// <summary>EnvironmentController scales the building itself.</summary>
        static GameObject Building() => Prefab("Building", go =>
        {
            go.AddComponent<ReusableObject>();
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("Building");
        });

        static GameObject Dummy() => Prefab("Dummy", go =>
        {
            go.AddComponent<ReusableObject>();
            Mesh("Model", go, new Vector3(0, 1f, 0), new Vector3(2.4f, 0.2f, 0.2f), Assets.Material("Dummy"));
            go.AddComponent<Dummy>();
        });

        /// <summary>
        /// PowerUp: a "Model" and the magnet, speed and bonus signs, the bonus one with its count text.
        /// The trigger is on the Model, so that hiding the Model on pick-up ends the contact.
        /// </summary>
        static GameObject PowerUp() => Prefab("PowerUp", go =>
        {
            go.AddComponent<ReusableObject>();
            var model = Mesh("Model", go, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), Assets.Material("PowerUp")).gameObject;
            var magnet = Obj("Magnet", model);
            var speed = Obj("Speed", model);
            var bonus = Obj("Bonus", model);
            Obj("Count", bonus).AddComponent<TextMeshPro>();
            var trigger = model.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            Add<PowerUp>(go, ("magnetObject", magnet), ("speedObject", speed), ("bonusObject", bonus));
        });
    }
}
