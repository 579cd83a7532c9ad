/*
 * Base spawner that holds the grunt types and the stage; Update does nothing here.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{

	public GruntType[] GruntTypes;

	public Stage Stage;

	public virtual void Update ()
	{

	}

}
