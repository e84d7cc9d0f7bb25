using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// Base of the sort windows: one choice button per label, the chosen one lit. A subclass sets
	/// _label before calling Initialize and stores _sortType into SortStatus before calling
	/// OnClickDecideButton, which saves SortStatus, reports and closes.
	/// </summary>
	public abstract class SortBase : WindowBase
	{
		[SerializeField]
		private GameObject _choiceButtonPrefab;
		[SerializeField]
		private Transform _choiceButtonParent;

		/// <summary>
		/// ボタンのラベル（並び順は種類の値の順）
		/// </summary>
		protected string[] _label;

		/// <summary>
		/// 選択中の種類
		/// </summary>
		protected int _sortType;

		private readonly List<Button> _choiceButtons = new List<Button>();
		private Action _onDecide;

		public virtual void Initialize(Action onDecide)
		{
			_onDecide = onDecide;

			for (int i = 0; i < _label.Length; i++)
			{
				var type = i;
				var go = Instantiate(_choiceButtonPrefab, _choiceButtonParent, false);
				go.SetActive(true);
				go.FindDeep("Text").GetComponent<Text>().text = _label[i];
				var button = go.GetComponent<Button>();
				button.onClick.AddListener(() => SetChoiceButton(type));
				_choiceButtons.Add(button);
			}
		}

		/// <summary>
		/// Chooses the sort type; only its button is lit.
		/// </summary>
		protected void SetChoiceButton(int sortType)
		{
			_sortType = sortType;
			for (int i = 0; i < _choiceButtons.Count; i++)
			{
				_choiceButtons[i].GetComponent<Image>().color = i == sortType ? Color.white : Color.gray;
			}
		}

		public virtual void OnClickDecideButton()
		{
			SavableSingleton<SortStatus>.Instance.Save();
			if (_onDecide != null)
			{
				_onDecide();
			}
			AnimationClose();
		}

		public void OnClickCloseButton()
		{
			AnimationClose();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
