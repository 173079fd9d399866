/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using Newtonsoft.Json.Linq;
using FC.DS;
using ZENLANIX.UI;
using UnityEngine;

public class LoginRewardItemDataLink: MonoBehaviour
{

	void Start () 
	{
	}
	
	void Update ()
	{
	}


}
