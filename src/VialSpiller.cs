using UnityEngine;

/// <summary>
/// Pooled stream of liquid from a pouring vial. A vial takes one when it starts pouring; the stream
/// follows the vial's spill pivot in the vial's colour and flows until the vial is empty, since a
/// vial that has started pouring keeps emptying. Unretain, when the vial lets it go, stops and hides
/// it until the pool hands it out again.
/// </summary>
public class VialSpiller : MasterBehaviour, IReusable
{
	public ParticleSystem streamParticles;

	private Vial _vial;
	private bool _isRetained;

	public void SetTargetVial(Vial vial)
	{
		_vial = vial;
		transform.position = vial.spillPivot.position;
		gameObject.SetActive(true);
	}

	public override void Tick()
	{
		trans.position = _vial.spillPivot.position;

		if (_vial.GetFlask().IsEmpty())
		{
			if (streamParticles.isPlaying)
			{
				streamParticles.Stop();
			}
			return;
		}

		ParticleSystem.MainModule main = streamParticles.main;
		main.startColor = _vial.GetColor();
		if (!streamParticles.isPlaying)
		{
			streamParticles.Play();
		}
	}

	#region IReusable

	public void Retain()
	{
		_isRetained = true;
	}

	public void Unretain()
	{
		_isRetained = false;
		StopStream();
	}

	public int GetRetainCount()
	{
		return _isRetained ? 1 : 0;
	}

	public void PrepareForRecycle()
	{
		_isRetained = false;
		StopStream();
	}

	#endregion

	private void StopStream()
	{
		_vial = null;
		streamParticles.Stop();
		gameObject.SetActive(false);
	}
}
