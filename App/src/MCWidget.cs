/*
 * A container whose rearrange step is left empty.
 */
using UnityEngine;

public class MCWidget : MContainer {

	protected override void OnReArrange (){
		
	}
}
