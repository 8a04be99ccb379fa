using UnityEngine;

namespace Farm
{
    /// <summary>
    /// The model of a crop on a garden bed (prefab farm/plants/&lt;name&gt;): one child object per
    /// growth stage, stage 1 first, of which only the current one is shown. Its own BoxCollider is the
    /// bed's collider while the crop grows (MapObjView.UpdateBox).
    /// </summary>
    public class PrefabPlants : MonoBehaviour
    {
        /// <summary>
        /// Seconds a stage takes to grow from nothing to full size when it appears during play.
        /// </summary>
        private const float GrowTime = 0.3f;

        [SerializeField]
        private GameObject[] _stages = new GameObject[0];

        private Renderer[] _renderers = new Renderer[0];
        private Transform _growing;
        private float _growElapsed;

        /// <summary>
        /// The prefab's name, so MapObjView keeps this instance while the crop stays the same.
        /// </summary>
        public string NamePlants { get; set; }

        /// <summary>
        /// Collects the renderers that SetOrderLayer sorts and makes sure the plant has its collider;
        /// called once on a new instance.
        /// </summary>
        public void Init()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
            if (GetComponent<BoxCollider>() == null)
            {
                gameObject.AddComponent<BoxCollider>();
            }
        }

        /// <summary>
        /// Shows stage (1 = the first) and hides the others; a stage past the last shows the last.
        /// Unless permanent (the state loaded with the farm), the new stage grows in from nothing.
        /// </summary>
        public void SetViewStage(int stage, bool permanent)
        {
            if (_stages.Length == 0)
            {
                return;
            }

            int index = Mathf.Clamp(stage, 1, _stages.Length) - 1;
            for (int i = 0; i < _stages.Length; i++)
            {
                _stages[i].SetActive(i == index);
            }

            if (_growing != null)
            {
                _growing.localScale = Vector3.one;
                _growing = null;
            }

            if (!permanent)
            {
                _growing = _stages[index].transform;
                _growing.localScale = Vector3.zero;
                _growElapsed = 0f;
            }
        }

        /// <summary>
        /// Puts every renderer of the plant at the given sorting order (the bed's depth order).
        /// </summary>
        public void SetOrderLayer(int order)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] != null)
                {
                    _renderers[i].sortingOrder = order;
                }
            }
        }

        private void Update()
        {
            if (_growing == null)
            {
                return;
            }

            _growElapsed += Time.deltaTime;
            float k = Mathf.Clamp01(_growElapsed / GrowTime);
            _growing.localScale = new Vector3(k, k, k);
            if (k >= 1f)
            {
                _growing = null;
            }
        }
    }
}
