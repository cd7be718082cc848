/*
 * Writes the current level number into LevelText once at Start, as "Level:" followed by the
 * number.
 */
using TMPro;
using UnityEngine;

public class ShowPlayerLevel : MonoBehaviour {

	[SerializeField] private TMP_Text LevelText;
	// Use this for initialization
	void Start () {
		LevelText.text = string.Format("Level:{0}", LevelManager.Instance.CurrentLevel);
	}
}
