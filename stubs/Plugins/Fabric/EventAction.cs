// Stand-in for Fabric (Tazman-Audio) EventAction: what an audio event asks for.
namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		PauseSound,
		ResumeSound
	}
}
