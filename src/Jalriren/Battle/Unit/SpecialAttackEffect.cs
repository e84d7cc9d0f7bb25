/*
 * Shows a sprite label that fades and shrinks in, holds, fades out, and then destroys its own
 * GameObject.
 */
using UnityEngine;
using Jalriren.Core;

namespace Jalriren.Battle.Unit
{
	public class SpecialAttackEffect : MonoBehaviour {

		/// <summary>
		/// マテリアル.
		/// </summary>
		public Material material { get; private set; }

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init ( Sprite sprite, Vector3 pos, float scale) {

			// マテリアル作成
			Shader shader	= Shader.Find( "Sprites/Default" );
			material		= new Material( shader );

			CreateObject ( sprite, pos, scale );
		}
		
		/// <summary>
		/// オブジェクト生成.
		/// </summary>
		void CreateObject ( Sprite sprite, Vector3 pos, float scale )
		{
			// Durations double when Time.timeScale is above 1.5.
			float num = (Time.timeScale > 1.5f) ? 2f : 1f;
			var go								= new GameObject( "DoubleAttackLabel" );
			go.transform.localPosition	= pos;
			go.transform.localScale *= scale;
			var spriteRenderer					= go.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = sprite;

			spriteRenderer.material			= material;
			spriteRenderer.sortingLayerName		= "UI";
            spriteRenderer.sortingOrder = 10000;

			// Parenting with false keeps pos and scale as local values under the effect.
			go.transform.SetParent(transform, false);

			GoTweenChain chain = new GoTweenChain();
			GoTweenFlow flow = new GoTweenFlow();
			
			var goColor = spriteRenderer.material.colorTo(0.25f * num, Color.white);
			var goScale = transform.scaleTo(0.25f * num, new Vector3(1f, 1f, 0.5f));
			// On start, the label is invisible and the effect root is at scale 3. Both ease to
			// full colour and scale 1 over 0.25 × num s, then fade out after a 0.5 s pause, about
			// one second in all at normal speed. Completion destroys the object.
			flow.setOnInitHandler( t => {
				spriteRenderer.material.color = Color.clear;
				transform.localScale = new Vector3(3f, 3f, 1.5f);
			});
			flow.insert(0f, goColor);
			flow.insert(0f, goScale);
			
			var goColorOff = spriteRenderer.material.colorTo(0.25f * num, Color.clear);
			
			chain.append(flow);
			chain.appendDelay(0.5f);
			chain.append(goColorOff);
			chain.setOnCompleteHandler(delegate (AbstractGoTween t){
				t.destroy();
				Destroy(gameObject);
			});
			chain.play();

		}
	}
}
