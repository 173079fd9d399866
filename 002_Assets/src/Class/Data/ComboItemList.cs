/*
 * Wraps a list of combo items that starts empty rather than null.
 */
using UnityEngine;
using System.Collections.Generic;

using FC.DS;

public class ComboItemList
{
	public List<ComboItemVO> list = new List<ComboItemVO>();
}
