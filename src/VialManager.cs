/*
 * Owns the pools of spawned vials and pour spillers, plus one break particle system. Spawners ask
 * Get for a copy of a scene vial; when more than 30 are active, the oldest free ones are made to
 * disappear. Vials call Break to play the effect and return themselves to the pool, and ask for a
 * spiller while pouring.
 */
using System.Collections.Generic;
using UnityEngine;

public class VialManager : SingleBehaviour<VialManager>
{
    private ReusePool<Vial> _vials;
    public Vial vialPrefab;

    private ReusePool<VialSpiller> _vialSpillers;
    public VialSpiller vialSpillerPrefab;

    private BreakVialParticles _particles;

    public void Start()
    {
        _vials = new ReusePool<Vial>(5, 30, HandleInitReusableDelegate);
        _vialSpillers = new ReusePool<VialSpiller>(5, 10, HandleInitVialSpillerReusableDelegate);

        _particles = Instantiate(RootBehaviour<Game>.Instance.laboratoryRoom.labParticlesHub.vialBreakParticleSystem);
    }

    public Vial GetVial(LabFluidComponentType fluidType)
    {
        // The first scene flask whose liquid matches the type is returned as a Vial; null if none
        // matches.
        Flask[] list = RootBehaviour<Game>.Instance.laboratoryRoom.vials;

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].liquid.componentType == fluidType)
            {
                return list[i].GetComponent<Vial>();
            }
        }

        return null;
    }

    public VialSpiller GetVialSpiller(Vial vial)
    {
        // The spiller is bound to the vial only when the pool returns one.
        VialSpiller vialSpiller = _vialSpillers.GetRetainedReusable();

        if (vialSpiller != null)
        {
            vialSpiller.SetTargetVial(vial);
        }

        return vialSpiller;
    }

    public Vial Get(Vial originalVial)
    {
        Vial vial = _vials.GetRetainedReusable();
        vial.CopyFrom(originalVial);
        vial.targetFlask = originalVial.targetFlask;
        int totalUsedVialsCount = _vials.GetActiveCount();

        // Entries are walked from the start of the used list and each counts as freed whether or
        // not it could be removed, e.g. 33 active means three entries; held, spawner-attached or
        // already disappearing ones are skipped.
        if (totalUsedVialsCount > 30)
        {
            var list = _vials.GetUsedList();

            for (int i = 0; i < list.Count; i++)
            {
                var vialOnList = list[i];

                if (!vialOnList.IsDisappearing())
                {
                    vialOnList.Disappear();
                }

                totalUsedVialsCount--;

                if (totalUsedVialsCount <= 30)
                {
                    break;
                }
            }
        }

        return vial;
    }

    Vial HandleInitReusableDelegate()
    {
        // Pool objects are created far below the scene and inactive until a caller places and
        // enables them.
        Vial vial = Instantiate(vialPrefab, Vector3.down * 666f, Quaternion.identity);
        vial.gameObject.SetActive(false);
        return vial;
    }

    VialSpiller HandleInitVialSpillerReusableDelegate()
    {
        VialSpiller vialSpiller = Instantiate(vialSpillerPrefab, Vector3.down * 666f, Quaternion.identity);
        vialSpiller.gameObject.SetActive(false);
        return vialSpiller;
    }

    BrokenVial HandleInitReusableBrokenVial()
    {
        return null;
    }

    public void ResetMixing()
    {
        List<Vial> list = _vials.GetUsedList();

        for (int i = 0; i < list.Count; i++)
        {
            list[i].ResetMixing();
        }
    }

    public void Break(Vial vial, Vector3 position, Vector3 velocity, float strength)
    {
        // A vial that is no longer retained has already been recycled, so it is not broken twice.
        if (vial.GetRetainCount() > 0)
        {
            // The break effect plays at the vial's own transform, in the vial's current color.
            _particles.transform.SetPositionAndRotation(vial.transform.position, vial.transform.rotation);
            _particles.SetLiquidColor(vial.GetColor());
            _particles.Play();
            _vials.ForceRecycle(vial);
        }
    }

    public void RecycleVialSpiller(VialSpiller vialSpiller)
    {
        _vialSpillers.ForceRecycle(vialSpiller);
    }
}
