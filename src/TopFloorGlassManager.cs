/*
 * Coordinates the draggable glasses on the table and the fixed obstacles they must avoid. Setup
 * appends entries for the tea machine and each traveller; these have no glass but supply a
 * collider and radius. SpawnGlasses activates the glasses and subscribes OnTouch, which acts only
 * after SetGlassesMoveble enables movement. OnTouch routes a press to the glass hit by a sphere
 * cast, then forwards the touch list to the glasses. GetGlassHeight and ClampGlassPosition say
 * where a moving glass may sit: stacked on upside-down glasses, kept out of larger entries, and
 * kept on the table.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopFloorGlassManager : MasterBehaviour
{
    #region Classes
    /// <summary>
    /// Data for one entry. Entries created in Setup for obstacles have glass null, and radius,
    /// transform and collider are filled in at runtime for every entry.
    /// </summary>
    [System.Serializable]
    public class GlassInfo
    {
        public TopFloorGlass glass;
        public Mesh glassMesh;
        public int fillsNeeded;
        public int notePitch;
        /// <summary>
        /// Measured once in Setup as the x extent of the world-space collider bounds, so the
        /// rotation and scale at that moment affect it.
        /// </summary>
        [System.NonSerialized] public float radius;
        [System.NonSerialized] public Transform glassTransform;
        [System.NonSerialized] public Collider glassCollider;
        // Filling liquid info
        public float liquidLocalPos = 0.8f;
        public float liquidScale = 1f;
    }
    #endregion
    #region Public Variables
    public List<GlassInfo> glasses;
    #endregion
    #region Private Variables
    /// <summary>
    /// Layer of the last real glass seen in Setup; the touch sphere cast only hits this layer.
    /// </summary>
    private int _glassLayer;
    private bool _movable;
    private Vector3 _tablePos;
    #endregion
    #region MasterBehaviour overrides
    public override void Setup()
    {
        TopFloor topFloor = Game.Instance.topFloor;
        GlassInfo info = new GlassInfo();
        info.glassTransform = topFloor.teaMachine.transform;
        // Obstacle entries go after the glasses assigned in the inspector, so the backward loops
        // below visit them first.
        glasses.Add(info);
        for (int i = 0; i < topFloor.travellers.Length; i++)
        {
            info = new GlassInfo();
            info.glassTransform = topFloor.travellers[i].transform;
            glasses.Add(info);
        }
        _tablePos = Game.Instance.topFloor.tableTransform.position;
        // Reset all glasses
        for (int i = 0; i < glasses.Count; i++)
        {
            GlassInfo gInfo = glasses[i];
            if (gInfo.glass != null)
            {
                // Each glass is handed its own entry.
                gInfo.glass.SetGlassInfo(glasses[i]);
                gInfo.glassTransform = gInfo.glass.transform;
                _glassLayer = gInfo.glass.gameObject.layer;
            }
            // Every entry, obstacle or glass, must have a collider among its children, since the
            // radius is read from it.
            gInfo.glassCollider = gInfo.glassTransform.GetComponentInChildren<Collider>();
            gInfo.radius = gInfo.glassCollider.bounds.extents.x;
        }
    }
    /// <summary>
    /// Runs after Setup, so the glasses are deactivated only after their colliders and radii have
    /// been measured.
    /// </summary>
    public override void LateSetup()
    {
        // Deactivate all glasses to whatever touches them deactivates with them
        for (int i = 0; i < glasses.Count; i++)
        {
            GlassInfo gInfo = glasses[i];
            if (gInfo.glass != null)
            {
                gInfo.glass.gameObject.SetActive(false);
            }
        }
    }
    #endregion
    #region Public methods
    public void SpawnGlasses()
    {
        AudioManager.PlayEffect(SceneAudioHub.topFloorAudioHub.teaMachine.pouring_glassesJumpOffTopOfMachineEffect);

        Vector3 tablePos = Game.Instance.topFloor.tableTransform.position;
        // All glasses appear from one random point 4–4.5 units from the table, 30–85° to either
        // side of its z axis; 60° at 4 units gives an offset of (3.46, 0, 2). The clamp then
        // limits world x to ±3, not the offset.
        float distFromCenter = Random.Range(4.0f, 4.5f);
        float angleRadians = Random.Range(30.0f, 85.0f) * Utils.RandomSign() * Mathf.Deg2Rad;
        Vector3 pos = tablePos + new Vector3(Mathf.Sin(angleRadians) * distFromCenter, 0.0f,
            Mathf.Cos(angleRadians) * distFromCenter);
        pos.x = Mathf.Clamp(pos.x, -3.0f, 3.0f);

        for (int i = 0; i < glasses.Count; i++)
        {
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null)
            {
                tGlass.gameObject.SetActive(true);
                tGlass.Appear(pos);
            }
        }

        // OnTouch ignores input until SetGlassesMoveble(true) is called.
        SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.PLAYER - 1);
    }

    public void HideGlasses()
    {
        for (int i = 0; i < glasses.Count; i++)
        {
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null)
            {
                tGlass.Reset();
                tGlass.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Drops glasses from last to first, stopping after the first upside-down one, so glasses
    /// earlier in the list than it are not dropped.
    /// </summary>
    public void SetGlassesMoveble(bool movable)
    {
        _movable = movable;
        for (int i = glasses.Count - 1; i >= 0; i--)
        {
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null)
            {
                tGlass.DropGlass();
                if (tGlass.IsUpsideDown())
                {
                    break;
                }
            }
        }
    }

    public void OnTouch(List<STTouch> touches)
    {
        if (!_movable) { return; }

        // New touches logic
        for (int i = 0; i < touches.Count; i++)
        {
            STTouch touch = touches[i];
            if (touch.Used == false && touch.State == STTouchState.Press)
            {
                // Each unused press casts a 0.5-radius sphere up to 100 units along its ray, and
                // the entry whose collider was hit gets the touch and hit point.
                Ray ray = touch.ToRay();
                RaycastHit hit;
                if (Physics.SphereCast(ray, 0.5f, out hit, 100.0f, 1 << _glassLayer))
                {
                    for (int g = glasses.Count - 1; g >= 0; g--)
                    {
                        if (glasses[g].glassCollider == hit.collider)
                        {
                            glasses[g].glass.OnTouchStart(touch, hit.point);
                        }
                    }
                }
            }
        }

        // Touch update logic
        for (int i = glasses.Count - 1; i >= 0; i--)
        {
            // Same order rule as SetGlassesMoveble: from last to first, stopping after the first
            // upside-down glass.
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null)
            {
                tGlass.OnTouch(touches);
                if (tGlass.IsUpsideDown())
                {
                    break;
                }
            }
        }
    }

    public void FillAllGlasses()
    {
        for (int i = 0; i < glasses.Count; i++)
        {
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null)
            {
                tGlass.FillCompletely();
            }
        }
    }

    /// <summary>
    /// Obstacle entries count as filled, so a list with no glasses returns true.
    /// </summary>
    public bool AreAllGlassesFilled()
    {
        for (int i = 0; i < glasses.Count; i++)
        {
            TopFloorGlass tGlass = glasses[i].glass;
            if (tGlass != null && tGlass.IsFilled() == false)
            {
                return false;
            }
        }
        return true;
    }

    // Looks for the highest glass on top of this position and returns its Y
    public float GetGlassHeight(Vector3 glassPosition, TopFloorGlass movingGlass)
    {
        // For an upright moving glass, returns the highest of its own y, the plate height, and the
        // top of each nearby upside-down glass whose bottom lies below the moving glass's bottom.
        // Nearby means a horizontal distance under 0.72 of the summed radii, for example 0.72 for
        // two radii of 0.5. An upside-down moving glass keeps its y.
        float maxY = glassPosition.y;
        float glassLowY = movingGlass.touchCollider.bounds.min.y;

        // Check if we're moving a glass or selecting if its hoverable or grabable
        if (movingGlass.IsUpsideDown() == false)
        {
            for (int i = glasses.Count - 1; i >= 0; i--)
            {
                GlassInfo gInfo = glasses[i];
                TopFloorGlass tGlass = gInfo.glass;
                if (tGlass != null && tGlass != movingGlass)
                {
                    if (tGlass.IsUpsideDown() == true)
                    {
                        Vector3 glassPos = gInfo.glassTransform.position;
                        glassPos.y = glassPosition.y;
                        float distToBucket = Vector3.Distance(glassPos, glassPosition);
                        float maxLength = (gInfo.radius * 0.72f + movingGlass.radius * 0.72f);
                        if (distToBucket < maxLength)
                        {
                            Bounds colliderBounds = gInfo.glassCollider.bounds;
                            // Validation needed for the quaternion bias
                            if (colliderBounds.min.y < glassLowY)
                            {
                                maxY = Mathf.Max(maxY, colliderBounds.max.y);
                            }
                        }
                    }
                }
            }

            // The plate lookup uses 1.1 times the glass radius.
            maxY = Mathf.Max(maxY, GetTableY(glassPosition, movingGlass.radius * 1.1f));
        }
        return maxY;
    }

    /// <summary>
    /// Pushes an upright moving glass out of every entry with a larger radius, obstacles included,
    /// then keeps any glass within the table's limit around its centre.
    /// </summary>
    public Vector3 ClampGlassPosition(Vector3 glassPosition, TopFloorGlass movingGlass)
    {
        // Check if we're moving a glass or selecting if its hoverable or grabable
        if (movingGlass.IsUpsideDown() == false)
        {
            Vector3 newGlassPosition = glassPosition;
            newGlassPosition.y = glassPosition.y;

            // check crossing with all cups
            for (int i = glasses.Count - 1; i >= 0; i--)
            {
                GlassInfo gInfo = glasses[i];
                TopFloorGlass tGlass = gInfo.glass;
                if (tGlass != movingGlass)
                {
                    if (movingGlass.radius < gInfo.radius)
                    {
                        Vector3 glassPos = gInfo.glassTransform.position;
                        glassPos.y = newGlassPosition.y;
                        float distToBucket = Vector3.Distance(glassPos, newGlassPosition);
                        // distToClamp is the overlap. The lerp factor is 1 whenever the overlap is
                        // zero or more, and Max drops negative results, so the push equals the
                        // overlap: radii 0.6 and 0.4 at 0.7 apart give 0.3 and end 1.0 apart. Each
                        // push starts from the already pushed position, and a glass exactly at a
                        // centre gets no direction to move in.
                        float distToClamp = (gInfo.radius + movingGlass.radius) - distToBucket;
                        newGlassPosition = newGlassPosition + (newGlassPosition - glassPos).normalized *
                            Mathf.Max(0f, Mathf.Lerp(0.5f, 1f, (distToClamp + 1.0f) / 1.0f) * distToClamp);
                    }
                }
            }

            glassPosition = newGlassPosition;
        }

        Vector3 centerPos = _tablePos;
        centerPos.y = glassPosition.y;
        Vector3 tableOffset = glassPosition - centerPos;
        float plateRadius = 5.0f;
        // The horizontal distance from the table centre is limited through
        // Utils.SoftClampPositional, with plateRadius 5 as the upper bound.
        glassPosition = centerPos + Vector3.ClampMagnitude(tableOffset,
            Utils.SoftClampPositional(tableOffset.magnitude, new Vector2(-42.0f, plateRadius), 0.1f));

        return glassPosition;
    }

    public float GetTableY(Vector3 position, float radius)
    {
        return Game.Instance.topFloor.plateManager.GetPlateAt(position, radius).y;
    }

    /// <summary>
    /// Requires at least one entry.
    /// </summary>
    public Vector3 GetGlassPosition()
    {
        return glasses[0].glassTransform.position;
    }

    /// <summary>
    /// Pairs the first three entries with the first three plates by index, so all three need a
    /// glass.
    /// </summary>
    public void PutGlassesOnPlates()
    {
        TopFloorPlateManager plateManager = Game.Instance.topFloor.plateManager;
        for (int i = 0; i < 3; i++)
        {
            plateManager.plates[i].SetPlateObjectForConsumptionDebug(glasses[i].glass);
            glasses[i].glass.SetTargetPosition(plateManager.plates[i].transform.position);
        }
    }

    /// <summary>
    /// Forwards the landing position to the plate manager's DropOnPlate.
    /// </summary>
    public void HitGround(TopFloorGlass glass, Vector3 position)
    {
        TopFloorPlateManager plateManager = Game.Instance.topFloor.plateManager;
        plateManager.DropOnPlate(position, 1.0f, false);
    }
    #endregion
}
