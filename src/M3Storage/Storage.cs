using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace M3Storage
{
    /// <summary>
    /// The match-3 art tables and the pools of the board's live pieces. Elements is indexed by an Elements value and
    /// Targets by a target type; Space, Honey and Dirth are the tile sets of the ground borders (TiledStone). The
    /// creatures, ginsengs, flowers and extra-move stones are pooled: an object is free again once it is deactivated.
    /// </summary>
    public static class Storage
    {
        private static readonly string[] UsinPrefabs =
        {
            "m3/usin_blue", "m3/usin_red", "m3/usin_green", "m3/usin_yellow", "m3/usin_brown"
        };
        private const string GinsengPrefab = "m3/ginseng";
        private const string FlowerPrefab = "m3/flower";
        private const string IncMovePrefab = "m3/inc_move";

        private static readonly Dictionary<string, List<GameObject>> _pools = new Dictionary<string, List<GameObject>>();

        public static readonly Sprite[] Elements = LoadSprites("m3/elements/", MaxValue(typeof(global::Elements)) + 1);
        public static readonly Sprite[] Targets = LoadSprites("m3/targets/", MaxValue(typeof(global::Targets)) + 1);
        public static readonly Sprite[] Space = LoadSprites("m3/space/", 13);
        public static readonly Sprite[] Honey = LoadSprites("m3/honey/", 13);
        public static readonly Sprite[] Dirth = LoadSprites("m3/dirth/", 20);
        /// <summary>
        /// The second look of a two-hit dirt top.
        /// </summary>
        public static readonly Sprite Dirth2Hp = Resources.Load<Sprite>("m3/dirth2hp");

        /// <summary>
        /// Forgets the pooled objects that are gone (destroyed with the board they sat on), before a level is built.
        /// </summary>
        public static void Clear()
        {
            foreach (var pool in _pools.Values)
                pool.RemoveAll(x => !x);
        }

        /// <summary>
        /// The creature of a colour stone, color being the colour's value minus one (0 Blue .. 4 Brown).
        /// </summary>
        public static GameObject GetUsin(int color, Transform parent)
        {
            return Get(UsinPrefabs[color], parent);
        }

        public static GameObject GetGinseng(Transform parent)
        {
            return Get(GinsengPrefab, parent);
        }

        public static GameObject GetFlower(Transform parent)
        {
            return Get(FlowerPrefab, parent);
        }

        public static IncMoveItem GetIncMove(Transform parent)
        {
            return Get(IncMovePrefab, parent).GetComponent<IncMoveItem>();
        }

        /// <summary>
        /// A free (inactive) pooled copy of the prefab, or a new one, placed at the parent's centre and shown.
        /// </summary>
        private static GameObject Get(string prefab, Transform parent)
        {
            List<GameObject> pool;
            if (!_pools.TryGetValue(prefab, out pool))
            {
                pool = new List<GameObject>();
                _pools[prefab] = pool;
            }
            var item = pool.FirstOrDefault(x => x && !x.activeSelf);
            if (item == null)
            {
                item = Object.Instantiate(ResStorage.GetPrefab(prefab));
                pool.Add(item);
            }
            item.transform.SetParent(parent, false);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            item.SetActive(true);
            return item;
        }

        private static Sprite[] LoadSprites(string path, int count)
        {
            var sprites = new Sprite[count];
            for (int i = 0; i < count; i++)
                sprites[i] = Resources.Load<Sprite>(path + i);
            return sprites;
        }

        private static int MaxValue(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<int>().Max();
        }
    }
}
