using UnityEngine;

public class TestPrompt : MonoBehaviour {
	
	void Update (){
		if (Input.GetKeyUp(KeyCode.T)){
			
			MGUI.Prompt(true, "Message_ NBNVN BDAFLKSDNS DVS<DMV",
			             "Detail_ sdsfbxcvbxcxcvzvcxzvzxvxzvxzvczxcvxv", 
	        	new string[2]{"Test", "Test2"}, 
	        	new MonoBehaviour[2]{this, this},
	 			new string[2]{"Test", "Test2"});
		}
		
		// Y passes an empty detail string and single-entry arrays.
		if (Input.GetKeyUp(KeyCode.Y)){

			MGUI.Prompt(false, "Message_JHJHB JNKJS NCLKSNCL KSM CLKHGYS CGHJS",
			             string.Empty, 
			            new string[1]{"Test"}, new MonoBehaviour[1]{this}, new string[1]{"Test"});
		}
		
		if (Input.GetKeyUp(KeyCode.U)){

			MGUI.Prompt(true, "Message_NBNVN\nBDAFLKSDNS DVSD MV",
			            "Detail_sdsfbxcvbxcxcvzvcxzvzxvxzvxzvczx\ncvxvsdsfbxcvbxcxcvzv\ncxzvzxvxzvxzvczxcvxvsdsfbxcvbxcxcvzvcxzv\nzxvxzvxzvczxcvxvsdsfbxcvbxcxcvzv\ncxzvzxvxzvxzvczxcvxvsdsfbxcvbxcxcvzvcx\nzvzxvxzvxzvczxcvxv", 
			new string[2]{"Test", "Test2"}, new MonoBehaviour[2]{this, this}, new string[2]{"Test", "Test2"});
		}
		
		if (Input.GetKeyUp(KeyCode.I)){

			MGUI.Prompt(false, "Message_NBNVN\nBDAFLKSDNS DVSD MV",
			            "Detail_sdsfbxcvbxxzvxzvczx\ncvxvsdxcvxvsdsfbxcvbxcxcvzv\ncxzvzxvxzvxzvczxcvxvsdsfbxcvbxcxcvzvcx\nzvzxvxzvxzvczxcvxv", 
			new string[2]{"Test", "Test2"}, new MonoBehaviour[2]{this, this}, new string[2]{"Test", "Test2"});
		}
		
		if (Input.GetKeyUp(KeyCode.O)){

			MGUI.Prompt("Message_NBNVN\nBDAFLKSDNS DVSD MV",
			             "Detail_sdsfbxcv bxxzvxcvbx cxcvzvcx\nzvzxvxzvxzvczxcvxv");
		}
	}
	
	void Test(){
		Debug.Log("Test");		
	}
	
	public void Test2 (){
		Debug.Log("Test2");
	}
}
