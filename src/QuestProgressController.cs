/*
 * Presents a UI text, slider and icon as one quest bar, exposing progress as a fraction mapped
 * linearly onto the slider's min to max range.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestProgressController : MonoBehaviour
{

	public Text textUI;
	public Slider progressBar;
	public Image questIcon;
    public float currentProgress;


	public string text { get{return getText();} set { setText(value);} }
	public float progress { get{return getProgress();} set { setProgress(value);} }
	public void onSliderChange(){
        setProgress(currentProgress);
    }
	private string getText()
	{
		return textUI.text;
	}

	private void setText( string value )
	{
        textUI.text=value;
    }

	private float getProgress()
	{
		// With min 0 and max 10, setting progress 0.3 gives value 3, and reading returns (3 - 0) /
		// 10 = 0.3.
		return (progressBar.value - progressBar.minValue)/(progressBar.maxValue - progressBar.minValue);
	}
	
	private void setProgress( float value )
	{
        currentProgress = value;
        progressBar.value=progressBar.minValue + (progressBar.maxValue - progressBar.minValue)*value;


	}

}
