using System.Collections.Generic;
using UnityEngine;

namespace ValnoVia.Core
{
	// base of the SDK's test scenes: a named list of test actions, filled before the scene starts
	public class BaseTest : MonoBehaviour
	{
		protected Dictionary<string, Func_Ptr> btnDic = new Dictionary<string, Func_Ptr>();

		protected virtual void InitBtnDic()
		{
		}

		protected virtual void InitPostStart()
		{
		}

		void Start()
		{
			InitBtnDic();
			InitPostStart();
		}
	}
}
