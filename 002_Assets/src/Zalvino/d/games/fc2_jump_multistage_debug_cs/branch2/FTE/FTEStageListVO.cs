using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// config/responeJson<race>: {"stages":{"<stage>":{"<step>":[{"id":"<event id>", "data":{...}}, ...]}}}
public class FTEStageListVO
{
	public Dictionary<string, Dictionary<string, List<JToken>>> stages = new Dictionary<string, Dictionary<string, List<JToken>>>();

	public List<JToken> GetMsg(int stage, int step)
	{
		Dictionary<string, List<JToken>> steps;
		List<JToken> msgs;
		if (stages == null || !stages.TryGetValue(stage.ToString(), out steps) || steps == null)
			return null;
		return steps.TryGetValue(step.ToString(), out msgs) ? msgs : null;
	}
}
