/*
 * Shows queued toast messages in a label that slides and fades, fed by polling MGUI.CurToast each
 * frame. DisplayToast queues AToast entries according to their ToastType. Update shows them one at
 * a time: it marks each shown entry and waits out its duration on RealTime before taking the next.
 * When no unshown entries remain, or StopToast runs, the label fades out and is deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

public class AToast {
    public ToastType type;
    public float durration;
    public string message;

    public AToast(ToastType type, float durration, string message) {
        this.type = type;
        this.durration = durration;
        this.message = message;
    }
}

public class MCToast : MonoBehaviour {
	
	
	
	public UIWidget wholeBG;
	
	private TweenPosition twPos;
	
	
	public UILabel labelToast;
	public UISprite bgToast;

    List<AToast> allToast = new List<AToast>();
    public bool isToasting;
    public float next = 0f;

	public Color bgColor;
	void Start(){
		labelToast.transform.localPosition = new Vector3(0f, wholeBG.height*0.5f-16f, 0f);
		labelToast.alpha = 0f;
		twPos = labelToast.GetComponent<TweenPosition> ();
	}
	
	/// <summary>
	/// Displays a toast.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="durration">Durration.</param>
	/// <param name="message">Message.</param>
	public void DisplayToast(ToastType type, float durration, string message){
        labelToast.gameObject.SetActive(true);
        labelToast.transform.localPosition = new Vector3(0f, wholeBG.height * 0.5f - 16f, 0f);
		// Messages that mention an error get a red background; only the English words are removed
		// from the text.
		if (message.Contains("lỗi") || message.Contains("Lỗi") || message.Contains("error") || message.Contains("Error")) {
			message = message.Replace("error",  string.Empty);
			message = message.Replace("Error",  string.Empty);
			bgToast.color = Color.red;
		}else{
			bgToast.color = bgColor;
		}

        if (!isToasting)
        {
            labelToast.alpha = 0f;
            labelToast.transform.localPosition = new Vector3(0f, wholeBG.height * 0.5f - 16f, 0f);
        }
		if (type == ToastType.Common) {
            allToast.Add(new AToast(type, durration, message));			
		}else if (type == ToastType.KeepOn){
            // An infinite duration makes next infinite once this toast is shown, so later toasts
            // wait until StopToast or an Overide toast clears the queue.
            allToast.Add(new AToast(type, float.PositiveInfinity, message));
        }
        else if (type == ToastType.Overide)
        {
            // Overide drops the queue and zeroes next, so the next Update shows this message at
            // once, fading in from 0.2 alpha.
            labelToast.alpha = 0.2f;
            allToast.Clear();
            next = 0f;
            allToast.Add(new AToast(type, durration, message));
        }
			
		this.isToasting = true;
	}

    public void StopToast() {
        allToast.Clear();
        isToasting = false;
    }
	
	// Update is called once per frame
	void Update () {
		
		// A posted toast is consumed by nulling MGUI.CurToast; a message containing [clear] stops
		// toasting instead of being shown.
		if (MGUI.NewToast && MGUI.CurToast != null ) {
            if (MGUI.CurToast.message.Contains("[clear]"))
            {
                if (this.isToasting)
                    StopToast();
                MGUI.CurToast = null;
            }
            else
            {
                DisplayToast(MGUI.CurToast.type, MGUI.CurToast.durration, MGUI.CurToast.message);
                MGUI.CurToast = null;
            }
		}else if (this.isToasting){
			if (labelToast.alpha < 1f){
				// At 2.5 per second, a fade from 0 takes 0.4 seconds.
				labelToast.alpha+=Time.deltaTime*2.5f;
			}else{
				labelToast.alpha = 1f;
			}
			
			if (RealTime.time > next){
				// Display toast
				
				bool noTost = true;
				for (int i=0; i<allToast.Count; i++){
					
					if (allToast[i].message != "none"){
						labelToast.text = allToast[i].message;
						// The string none marks an entry as shown, so a toast whose text is
						// exactly none is skipped. Example: a 3 second toast shown at time 10 sets
						// next to 13.
						allToast[i].message = "none";
						next = RealTime.time + allToast[i].durration;
						twPos.from.y = twPos.to.y = wholeBG.height*0.5f-16f;
						twPos.ResetToBeginning();
						twPos.PlayForward();
						noTost = false;
						break;
					}
				}
				
				if (noTost){
					allToast.Clear();
					isToasting = false;
				}
			}
		}else{
			if (labelToast.alpha > 0f){
				// At 4 per second, a full fade-out takes 0.25 seconds before the label is
				// deactivated.
				labelToast.alpha-=Time.deltaTime*4f;
			}else{
				labelToast.gameObject.SetActive(false);
			}
		}
	}
}
