/*
 * Keeps a keyed set of clones of a template object and marks at most one of them selected by
 * toggling its Enable child. Initialize must run before adding clones. It destroys the existing
 * clones, empties the dictionary and resets the selection to -1, meaning none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class SelectIcons : MonoBehaviour
    {
        [SerializeField] private GameObject _select;

        private int _currentSelect;
        private Dictionary<int, GameObject> _icons = new Dictionary<int, GameObject>();

        public void Initialize()
        {
            Clear();
            _icons.Clear();
            _currentSelect = -1;
        }

        public void AddSelectIcon(int index)
        {
            GameObject go = Instantiate(_select, transform, false);
            go.SetActive(true);
            // Dictionary.Add throws on a duplicate key, so each index can be added only once per
            // Initialize.
            _icons.Add(index, go);
        }

        public void SetSelect(int index)
        {
            // Selecting the current index again returns early without toggling.
            if (_currentSelect == index)
            {
                return;
            }

            // On the first selection _currentSelect is -1, and ToggleSelect ignores it.
            ToggleSelect(_currentSelect, false);
            ToggleSelect(index, true);
            _currentSelect = index;
        }

        private void ToggleSelect(int index, bool enable)
        {
            if (index == -1)
            {
                return;
            }

            // An index that was never added throws KeyNotFoundException.
            GameObject go = _icons[index].FindDeep("Enable");
            go.SetActive(enable);
        }

        private void Clear()
        {
            foreach (Transform child in transform)
            {
                // The template is kept so later AddSelectIcon calls can still clone it.
                if (child == _select.transform)
                {
                    continue;
                }

                Destroy(child.gameObject);
            }
        }
    }
}
