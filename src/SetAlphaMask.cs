/*
 * Adds a ToJ Mask in Awake. SetMask puts _maskImage on the MeshRenderer's material, then applies
 * the mask to the children.
 */
using UnityEngine;
using ToJ;

public class SetAlphaMask : MonoBehaviour {

	Mask _mask;

	[SerializeField]
	Texture _maskImage;

	void Awake() {
		this.gameObject.AddComponent<Mask>();
		_mask = this.gameObject.GetComponent<Mask>();
	}

	public void SetMask() {
		gameObject.GetComponent<MeshRenderer>().material.mainTexture = _maskImage;

		_mask.ApplyMaskToChildren();
	}

}
