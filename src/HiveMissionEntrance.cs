/*
 * Hides a mission entrance once the infested district at its position ends. For a pending or
 * hidden mission, Start looks up or creates the district for the entrance's zip code and area,
 * then subscribes to that district's end event. OnDistrictInfested sets the animator state, drops
 * the subscription and deactivates the object.
 */
using UnityEngine;

public class HiveMissionEntrance : MissionEntrance
{
    protected InfestedDistrict district;

    protected override void Start()
    {
        base.Start();

        if (mission == null)
            return;

        if (mission.state == Mission.State.Pending || mission.state == Mission.State.Hidden)
        {
            InfestationManager manager = InfestationManager.instance;
            if (manager != null)
            {
                district = manager.InfestedDistrictForZipCode(
                            ZipCodeController.instance.ZipCodeForPosition(transform.position),
                            GameSessionManager.instance.AreaIDForPosition(transform.position), true);

                if (district != null && !district.isLost)
                {
                    district.endListeners += OnDistrictInfested;
                }
                else
                {
                    // A lost district, or no district at all, is handled at once as not saved, so
                    // the entrance closes right away.
                    OnDistrictInfested(null, false);
                }
            }
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (district != null)
        {
            district.endListeners -= OnDistrictInfested;
        }
    }

    protected void OnDistrictInfested(InfestedDistrict district, bool saved)
    {
        if (animator != null)
        {
            animator.SetInteger(hashed_I_State, saved ? 1 : 2);
        }

        if (district != null)
        {
            district.endListeners -= OnDistrictInfested;
        }

        gameObject.SetActive(false);
    }

}
