/*
 * Mirrors this object's active state onto two lists: enabling it activates every follower and
 * deactivates every inverse follower, and disabling it does the reverse.
 */
using UnityEngine;

public class ActivenessForwarding : MonoBehaviour {
	
	public GameObject[] followers;
	public GameObject[] invertFollowers;

	void OnEnable (){
        for (int i=0; i<followers.Length; i++)
            followers[i].SetActive(true);
        for (int i = 0; i < invertFollowers.Length; i++)
            invertFollowers[i].SetActive(false);
	}

    void OnDisable()
    {
        for (int i = 0; i < followers.Length; i++)
            followers[i].SetActive(false);
        for (int i = 0; i < invertFollowers.Length; i++)
            invertFollowers[i].SetActive(true);
    }
}
