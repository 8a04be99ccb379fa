using System.Collections.Generic;
using UnityEngine;

namespace theGame
{
    public class IncComponents : TheGameComponent
    {
        List<IncComponent> _components = new List<IncComponent>();

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Adding or removing components during this loop throws, because the list is being
            // enumerated.
            foreach (IncComponent component in _components)
            {
                component.Update();
            }
        }

        public bool IsWork()
        {
            // True while any component is registered.
            return _components.Count > 0;
        }

        public void AddComponent(IncComponent component)
        {
            _components.Add(component);
        }

        public void DelComponent(IncComponent component)
        {
            _components.Remove(component);
        }
    }
}
