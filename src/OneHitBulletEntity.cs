/*
 * Bullet that hits once. Until the hit it runs the shooter's algorithm each frame; afterwards it
 * stays fixed at targetPoint. After the hit is applied it plays a "Bullet_hit" effect from
 * whichever particle component has one. With neither component, or with GameManager.NoFX set, it
 * deactivates at once.
 */
using com.fenbenix.td.core;
using UnityEngine;

public class OneHitBulletEntity : BaseBulletEntity
{
	#region fields

	private TrailRenderer _trailRenderer;
	private float _lastTrailTime;
	private int _trailTimer = 1;

	#endregion

	public override void Awake()
	{
		base.Awake();
		_trailRenderer = GetComponent<TrailRenderer>();
		if (_trailRenderer != null)
		{
			_lastTrailTime = _trailRenderer.time;
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		
		if (_trailRenderer != null)
		{
			// Zeroing the trail time clears the old trail so a reused bullet does not draw a
			// streak from its last position.
			_trailRenderer.time = 0;
		}
	}

	public override void Update()
	{
		base.Update();

		if (!isActive)
			return;

		// Restores the saved trail time on the second Update after deactivation zeroed it: the
		// first pass drops _trailTimer from 1 to 0, and the next restores the time.
		if (_trailRenderer != null && _trailRenderer.time == 0)
		{
			if (_trailTimer <= 0)
			{
				_trailRenderer.time = _lastTrailTime;
				_trailTimer = 1;
			}
			else
				_trailTimer--;
		}
		
		if (_isHitted)
		{
			info.transform.position = targetPoint;
		}
		else
		{
			if (null != shootAlgorithmDelegate)
				shootAlgorithmDelegate(this);
		}
	}
	
	public override void OnShooted()
	{
		base.OnShooted();
		
		_isHitted = false;
		lastMagnitudeToTarget = int.MaxValue;
	}
	
	protected override void ApplyHit()
	{
		base.ApplyHit();
		
		if (null != particlesController && null != particlesController.GetEmitter("Bullet_hit") && !GameManager.NoFX)
		{
			ShowBulletHitAnimation();
		}
		else if (null != _particleSystemComponent && null != _particleSystemComponent.GetEmitter("Bullet_hit") && !GameManager.NoFX)
		{
			if (info.gameObject.activeSelf)
			{
				 ShowBulletHitParticleSystem();
					
				// Set only when ShowBulletHitParticleSystem found the emitter; otherwise the
				// bullet has already deactivated.
				if (_waitBulletHitAnimation)
				{					
					_particleSystemComponent.GetEmitter("Bullet_hit").Play();
				}
			}
		}
		else
			Deactivate();

	}
}
