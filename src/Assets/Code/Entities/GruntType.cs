using UnityEngine;

public class GruntType : MonoBehaviour
{
	public Grunt GruntPrefab;

	public float Chance = 1.0f;

	public int Income = 1;

	public Grunt Create (Stage stage)
	{
		// Type is set and the grunt is added to the stage before it is activated. So the Update
		// run from OnEnable already sees them.
		var grunt = GruntPrefab.Instantiate (stage.World, false);
		grunt.Type = this;
		stage.AddItem (grunt);
		grunt.gameObject.SetActive (true);
		return grunt;
	}

}
