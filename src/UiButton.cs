using UnityEngine;

/// <summary>
/// Screen button hit-tested against its collider's bounds. Owners feed it touches (TakeTouch,
/// Press, UpdateOnButton, Release or ReleaseOutside, ReleaseTouch); subclasses give it its look
/// through the virtual hooks. Setup runs at Start and Tick every frame.
/// </summary>
public class UiButton : MonoBehaviour
{
	public Renderer ccRenderer;
	public Collider ccCollider;
	public bool hideOnStart;

	/// <summary>
	/// The touch the button's owner has handed it, or null.
	/// </summary>
	public STTouch touch { get; private set; }

	/// <summary>
	/// Shown pressed: set by Press, and while held it follows whether the finger is over the
	/// button.
	/// </summary>
	protected bool isPressed;

	protected virtual void Awake()
	{
		if (ccCollider == null)
		{
			ccCollider = GetComponentInChildren<Collider>();
		}
		if (ccRenderer == null)
		{
			ccRenderer = GetComponentInChildren<Renderer>();
		}
	}

	private void Start()
	{
		Setup();
	}

	private void Update()
	{
		Tick();
	}

	public virtual void Setup()
	{
	}

	public virtual void Tick()
	{
	}

	/// <summary>
	/// The touch's ray through the given camera hits the collider's bounds; a hidden button
	/// (collider disabled) takes no touches. With checkUsed a touch already claimed is refused.
	/// </summary>
	public bool InterestedInTouch(STTouch touch, bool checkUsed, Camera camera)
	{
		if (checkUsed && touch.Used)
		{
			return false;
		}
		return ccCollider.enabled && ccCollider.bounds.IntersectRay(camera.ScreenPointToRay(touch.Position));
	}

	public void TakeTouch(STTouch touch)
	{
		this.touch = touch;
	}

	public void ReleaseTouch()
	{
		touch = null;
	}

	/// <summary>
	/// The base button has no animation of its own; subclasses play theirs.
	/// </summary>
	public virtual void Press(bool playAnimation = false, bool activate = true)
	{
		if (activate)
		{
			isPressed = true;
		}
	}

	public virtual void Release(bool playAnimation = false)
	{
		isPressed = false;
	}

	/// <summary>
	/// The finger was lifted away from the button: nothing is triggered and the pressed look goes.
	/// </summary>
	public void ReleaseOutside(bool playAnimation)
	{
		if (isPressed)
		{
			isPressed = false;
			OnOut();
		}
	}

	public void UpdateOnButton(bool onButton)
	{
		if (onButton && !isPressed)
		{
			isPressed = true;
			OnIn();
		}
		else if (!onButton && isPressed)
		{
			isPressed = false;
			OnOut();
		}
	}

	public virtual void OnIn()
	{
	}

	public virtual void OnOut()
	{
	}

	public virtual void Hide()
	{
		isPressed = false;
	}
}
