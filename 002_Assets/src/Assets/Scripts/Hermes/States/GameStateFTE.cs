using System.Collections.Generic;
using ZENLANIX.State;
using ZENLANIX.Net;
using JsonFx.Json;
using ZENLANIX;
using ZENLANIX.UI;
using Newtonsoft.Json.Linq;

/// <summary>
/// Stages are kept in list order, and each stage holds its own steps.
/// </summary>
public class FTEConfig
{
	public List<FTEStage> stages = new List<FTEStage>();
}

public class FTEStage
{
	public int id;//stage's id
	public bool done;//indicate if the stage had been done if it is called once

	public List<FTEStep> steps = new List<FTEStep>();
}

public class FTEDrag
{
	public string dragFrom;//作为拖拽角色时，传送原始对象地址
	public string dragTarget;//作为拖拽目的地时，传送目标对象地址
}

public class FTEPrevStep
{
	public string requestID;
	public string gotoState;
	public bool battleFTE;
}

public class FTEPostStep
{
	public string gotoState;
	public string pushState;
	public bool clearState;
}

/// <summary>
/// A step keeps the initializer values for any field that is not set: drag list and mask on, no
/// arrow, zero size offset.
/// </summary>
public class FTEStep
{
	public int id = 0;//present current pos in tutorial process
	public bool isDragList = true;//indicate if the step need drag and drop
	public bool showMask = true;//indicate if the step need show mask
	public bool active;//indicate if the step has been activated
	public bool done;//indicate if the step has been done
	public string triggerState;//wait to swith on/off current step
	public string triggerEvent;//wait to swiched on current step
	public string finishEvent;//step will be done if same event is called again while current step has been active.
	public bool autoFinish;
	/// <summary>
	/// -1 is the default and lies outside the 0-3 side range.
	/// </summary>
	public int arrowPos = -1;//show arrow mask in the specified side:0,1,2,3
	public UnityEngine.Vector2 sizeOffset = UnityEngine.Vector2.zero;
	public FTEDrag drag;//declare drag object for current step
	public bool needServer;
	public bool stepCommit;//distinguish first step commit or the others
	public bool canContinue;
	public bool showGiftCard;

	public string highLight;
	public bool highLightParent;

	/// <summary>
	/// Guide placement used when a step does not set its own.
	/// </summary>
	public UnityEngine.Vector4 guidePos = new UnityEngine.Vector4(0f, 0f, 0.15f, 0.65f);
	public string guideMsg;//tip for current step
	public FTEPrevStep prepare;
	public FTEPostStep postStep;

	public bool disableCellInParty;  //是否disable队伍里面
}
