/*
 * Mirrors the peak level of each output channel of the master mix onto one slider per channel. The
 * head DSP of the master channel group is looked up when the component starts, and again each
 * frame until it is found.
 */
using UnityEngine;

public class SoundMeterSliderUI : MonoBehaviour {

	protected FMOD.DSP masterHead;

	[SerializeField]
	protected UISlider[] sliders = new UISlider[0];

	protected FMOD.DSP_METERING_INFO output = new FMOD.DSP_METERING_INFO();

	// Use this for initialization
	void Start () {
		FetchDSP();
	}
	
	private void FetchDSP()
	{
		FMOD.System system = FMODUnity.RuntimeManager.LowlevelSystem;

		FMOD.ChannelGroup masterGroup;
		system.getMasterChannelGroup(out masterGroup);

		if (masterGroup != null)
		{
			masterGroup.getDSP(0, ref masterHead);
			// Metering has to be enabled before getMeteringInfo returns levels.
			masterHead.setMeteringEnabled(true,true);
		}
	}

	void OnDestroy()
	{
		if (masterHead != null)
		{
			masterHead.release();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (masterHead == null)
		{
			FetchDSP();
		}
		if (masterHead == null) return;
		
		masterHead.getMeteringInfo(null, output);
		// Slider i shows channel i. Sliders beyond the channel count keep their last value.
		for (int i = 0; i < sliders.Length && i < output.numsamples; i++)
		{
			UISlider sl = sliders[i];
			sl.value = output.peaklevel[i];
		}
	}
}
