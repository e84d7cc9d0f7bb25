/*
 * Hides a set of material objects, flies a spawned effect from each toward a destination, then
 * shows the materials again and runs a callback. Initialize spawns the effects and starts a
 * coroutine that waits on the material effect, places a ring effect at the destination and lets
 * Update begin moving. When Update's timer reaches 1, a second coroutine waits for the ring to
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalriren.SceneController
{
	public class EnhancementAnimation : MonoBehaviour
	{
		List<GameObject>			_materialList;
		List<RectTransform>			_materialAnimationList	= new List<RectTransform>();

		RectTransform				_destination;

		[SerializeField]
		GameObject					_enhanceAnimationPrefab;

		[SerializeField]
		GameObject					_eff_eve_bigPrefab;

		ParticleSystem				_materialParticle;

		ParticleSystem				_eveRingParticle;

		float						_time					= 0;

		Action						_callback;

		bool						_animationStart			= false;

		const float					WAIT_TIME_BEFORE_ANIMATION = 2.6f;

		bool						_animationEnd			= false;

		const float					_speed					= 1.25f;

		Coroutine					_coroutine;

		bool						_useMaterials			= true;

		/// <summary>
		/// With useMaterials, _materialParticle is overwritten on each pass, so it ends up holding
		/// the particle of the last effect spawned.
		/// </summary>
		public void Initialize( List< GameObject > materialList, RectTransform destination, bool useMaterials, Action callback )
		{
			_materialList	= materialList;
			_destination	= destination;
			_callback		= callback;
			_useMaterials	= useMaterials;

			foreach( GameObject material in _materialList )
			{
				if( _useMaterials )
				{
					GameObject go = Instantiate( _enhanceAnimationPrefab );
					_materialParticle = go.FindDeep( "thunder1" ).GetComponent< ParticleSystem >();
					go.transform.SetParent( transform, false );
					go.AddComponent< RectTransform >();
					go.GetComponent< RectTransform >().position = material.GetRectTransform().position;
					_materialAnimationList.Add( go.GetRectTransform() );
					material.transform.parent.gameObject.SetActive( false );
				}
				else
				{
					material.transform.parent.gameObject.SetActive( false );
				}
			}

			_coroutine = StartCoroutine( "WaitBeforeAnimation" );
		}

		public void Update()
		{
			if( _animationStart == false )
			{
				return;
			}

			if( _animationEnd )
			{
				return;
			}

			for( int i = 0; i < _materialAnimationList.Count; i++ )
			{
				// Each frame lerps from the current position, not a fixed start, so the effect
				// closes part of the remaining gap and slows as it arrives.
				_materialAnimationList[ i ].position = Vector2.Lerp( _materialAnimationList[ i ].GetRectTransform().position, _destination.position, _time );
			}

			// At speed 1.25, _time goes from 0 to 1 in 0.8 seconds.
			_time += Time.deltaTime * _speed;

			if( _time >= 1f )
			{
				_coroutine = StartCoroutine( "WaitAfterAnimation" );
			}
		}

		IEnumerator WaitBeforeAnimation()
		{
			if( _useMaterials )
			{
				// The move waits until that last effect has played for 2.6 seconds.
				yield return new WaitWhile( () => _materialParticle.time < WAIT_TIME_BEFORE_ANIMATION );
			}

			GameObject go = Instantiate( _eff_eve_bigPrefab );
			go.transform.SetParent( transform, false );
			go.AddComponent< RectTransform >();
			go.GetComponent< RectTransform >().position = _destination.position;
			_eveRingParticle = go.FindDeep( "glitter1 (1)" ).GetComponent< ParticleSystem >();
			_animationStart = true;
		}

		/// <summary>
		/// Shows the materials and calls back at once, without waiting for the ring effect.
		/// </summary>
		public void SkipAnimation()
		{
			_animationEnd = true;

			foreach( GameObject material in _materialList )
			{
				material.transform.parent.gameObject.SetActive( true );
			}

			_callback();
		}

		IEnumerator WaitAfterAnimation()
		{
			// Set before the wait so that Update stops at once and does not start this coroutine
			// again.
			_animationEnd = true;

			yield return new WaitWhile( () => _eveRingParticle.isPlaying );

			foreach( GameObject material in _materialList )
			{
				material.transform.parent.gameObject.SetActive( true );
			}

			_callback();
		}

		void OnDestroy()
		{
			if( _coroutine != null )
			{
				StopCoroutine( _coroutine );
			}
		}
	}
}
