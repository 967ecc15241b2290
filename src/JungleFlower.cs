/*
 * Maps each flower's note names to note indexes once in play mode, then raycasts a touch against
 * the flower's colliders and reports which collider was hit, with its note and the touch time.
 */
using UnityEngine;

public class JungleFlower : MasterBehaviour
{
    public Collider[] colliders;
    public string[] notes;

    private int[] _noteIndexes;

    public override void Init()
    {
        base.Init();

        if (!Application.isPlaying)
            return;

        // A name missing from the note dictionary leaves its entry at 0. Collider i reads entry i,
        // so notes needs at least as many entries as colliders.
        _noteIndexes = new int[notes.Length];

        for (int i = 0; i < notes.Length; i++)
        {
            int noteIndex = -1;
            string note = notes[i];

            if (NoteSequence.noteDictionary.TryGetValue(note, out noteIndex))
            {
                _noteIndexes[i] = noteIndex;
            }
        }
    }

    public JungleFlowerTouchIndex GetColliderIndexOnTouch(STTouch touch)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            // The first collider hit within 100 units wins; later colliders are not tested.
            if (colliders[i].Raycast(touch.ToRay(), out RaycastHit hit, 100f))
            {
                return new JungleFlowerTouchIndex(this, i, Time.time, _noteIndexes[i]);
            }
        }

        return null;
    }
}

/// <summary>
/// Record of one hit: flower, collider index, time of the touch and note index.
/// </summary>
public class JungleFlowerTouchIndex
{
    public JungleFlower jungleFlower;
    public int touchIndex;
    public float timeOnTouch;
    public int noteIndex;

    public JungleFlowerTouchIndex(JungleFlower jungleFlower, int touchIndex, float timeOnTouch, int noteIndex)
    {
        this.jungleFlower = jungleFlower;
        this.touchIndex = touchIndex;
        this.timeOnTouch = timeOnTouch;
        this.noteIndex = noteIndex;
    }
}
