using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI
{
	/// <summary>
	/// A row of toggles of which exactly one is on; NowSelectIndex is the index of that one in
	/// _toggles.
	/// </summary>
	public class ToggleListManager : MonoBehaviour
	{
		[SerializeField]
		private List<Toggle> _toggles;

		private int _nowSelectIndex;
		private bool _isListening;

		public int NowSelectIndex
		{
			get { return _nowSelectIndex; }
		}

		/// <summary>
		/// Turns on the toggle at index and every other one off.
		/// </summary>
		public void Initialize(int index)
		{
			if (!_isListening) {
				_isListening = true;
				for (int i = 0; i < _toggles.Count; i++) {
					var toggleIndex = i;
					_toggles[i].onValueChanged.AddListener(isOn => {
						if (isOn) Select(toggleIndex);
					});
				}
			}
			Select(index);
		}

		private void Select(int index)
		{
			_nowSelectIndex = index;
			for (int i = 0; i < _toggles.Count; i++) {
				_toggles[i].isOn = i == index;
			}
		}
	}
}
