/*
 * Keeps every registered GameState by id and runs the navigation between them. Ordinary states
 * live on a stack: GotoState replaces the top or the whole stack, PushState pauses the top and
 * stacks a new state, and PopState leaves the top and resumes the states it uncovers. Static
 * states stay outside the stack, in an active list handled by ActiveState and DisableState. Each
 * change of the active top is announced with EventStateActive. Network events go to stacked states
 * first, then to the rest, until one handles them.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZENLANIX.Net;

namespace ZENLANIX.State
{
    public class GameStateManager : Manager
    {
    	/// <summary>
    	/// Emitted with the id of the state that has just become active on the stack.
    	/// </summary>
    	public const string EventStateActive = "EventStateActive";
    	
        public GameStateManager()
        {
        }

        public override void Initialize(Facade facade, FacadeConfig config)
        {
            base.Initialize(facade, config);
            facade.emitter.On<ResponseHead, JToken>("OnNetEvent", OnNetEvent);
            facade.emitter.On("OnUpdate", base.Update);
        }

        /// <summary>
        /// Calls OnUpdate on every registered state, whether or not it is stacked or active.
        /// </summary>
        public override void Update()
        {
            foreach (var s in states_)
            {
                s.Value.OnUpdate();
            }
        }

        public override void Dispose()
        {
            // States are left from the top down before all registered states are disposed.
            while (stateStack_.Count > 0)
            {
                stateStack_.Peek().Leave();
                stateStack_.Pop();
            }

            foreach (var s in states_)
            {
                s.Value.Dispose();
            }
        }

        public void Register(GameState gs)
        {
            // A duplicate id makes Dictionary.Add throw before Initialize runs, so each id can be
            // registered once.
            states_.Add(gs.id, gs);
            gs.Initialize();
        }

        public GameState GetState(string id)
        {
            GameState o = null;
            if (states_.TryGetValue(id, out o))
            {
                return o;
            }
            return null;
        }

        /// <summary>
        /// With bClear, every stacked state is left and popped; otherwise only the top is. Example:
        /// with the stack top-first [A, B], GotoState("C") gives [C, B], and with bClear it gives
        /// [C]. States left below are not resumed or shown.
        /// </summary>
        public void GotoState(string id, object data = null, bool bClear = false)
        {
            GameState o = null;
            if (states_.TryGetValue(id, out o))
            {
                if(o.IsStatic)
                {
                    Debug.LogError("Can not goto static state");
                    return;
                }
                if (stateStack_.Count > 0)
                {
                    if (bClear)
                    {
                        while (stateStack_.Count > 0)
                        {
                            stateStack_.Peek().Leave();
                            stateStack_.Pop();
                        }
                    }
                    else if(stateStack_.Count > 0)
                    {
                        stateStack_.Peek().Leave();
                        stateStack_.Pop();
                    }
 
                }
                stateStack_.Push(o);
                o.Enter(data);
                emitter.Emit(EventStateActive, o.id);
            }
            else
            {
                Debug.LogError("goto undefined state {0}", id);
            }
        }

        /// <summary>
        /// Unlike GotoState, an unknown id is ignored without a log.
        /// </summary>
        public void PushState(string id, object data = null)
        {
            
            GameState o = null;
            if (states_.TryGetValue(id, out o))
            {
                if (o.IsStatic)
                {
                    Debug.LogError("Can not push static state");
                    return;
                }
                if (stateStack_.Count > 0)
                {
                    stateStack_.Peek().Pause();
                    // A new state that hides previous ones hides the screens and scenes of every
                    // stacked state, not just the top.
                    if (o.HidePrevious)
                    {
                        foreach (var s in stateStack_)
                        {
                            s.HideScreensCreated();
                        }
                    }
                }
                stateStack_.Push(o);
                o.Enter(data);
                emitter.Emit(EventStateActive, o.id);
            }
        }

        /// <summary>
        /// After popping, walks the remaining stack from the top and resumes states until it has
        /// included one whose HidePrevious is true. Example: top-first [X (HidePrevious false), Y
        /// (true), Z] resumes Y then X, leaves Z hidden, and emits EventStateActive for X.
        /// </summary>
        public void PopState()
        {
            if (stateStack_.Count > 0)
            {
                var o = stateStack_.Pop();
                o.Leave();
                if (stateStack_.Count > 0)
                {
                    // Pushing onto a second stack reverses the order, so resumption runs from the
                    // lowest uncovered state up to the top, and the last one resumed is the one
                    // announced.
                    Stack<GameState> states = new Stack<GameState>();
                    var showPrevious = true;
                    var statesArr = stateStack_.ToArray();
                    foreach (var s in statesArr)
                    {
                        if (!showPrevious)
                            break;
                        showPrevious = !s.HidePrevious;
                        states.Push(s);
                    }
                    statesArr = states.ToArray();
                    for(var i = 0; i < statesArr.Length; ++i)
                    {
                        statesArr[i].ShowScreensCreated();
                        // Each resumed state receives the id of the state that was popped.
                        statesArr[i].Continue(o.id);
                        if(i == statesArr.Length - 1)
                        {
                            emitter.Emit(EventStateActive, statesArr[i].id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only static states are accepted. Activating one that is already active leaves it and
        /// re-enters it with the new data, and the list holds it only once.
        /// </summary>
        public void ActiveState(string id, object data)
        {
            GameState o = null;
            if (states_.TryGetValue(id, out o))
            {
                if (!o.IsStatic)
                {
                    Debug.LogError("Can not active no static state");
                    return;
                }
                var exists = false;
                if (activeStates_.Contains(o))
                {
                    o.Leave();
                    exists = true;
                }
                o.Enter(data);
                if (!exists)
                    activeStates_.Add(o);    
            }
        }

        public void DisableState(string id)
        {
            GameState o = null;
            if (states_.TryGetValue(id, out o))
            {
                if (!o.IsStatic)
                {
                    Debug.LogError("Can not disable no static state");
                    return;
                }
                // Disabling a static state that is not active only logs a warning.
                if (!activeStates_.Contains(o))
                {
                    Debug.LogWarning("Try disable state which has not been actived");
                    return;
                }
                o.Leave();
                activeStates_.Remove(o);
            }
        }

        /// <summary>
        /// Stack.ToArray lists states from the top, so the top state gets the first chance, and a
        /// true result from any handler stops delivery. States not on the stack, including inactive
        /// ones, are tried afterwards in the dictionary's enumeration order.
        /// </summary>
        public void OnNetEvent(ResponseHead head, JToken data)
        {
            var id = head.id;
            var stateStack = stateStack_.ToArray();
            foreach (var s in stateStack)
            {
                if (s.OnNetEvent(id, data))
                    return;
            }

            foreach (var s in states_)
            {
                bool onStack = false;
                foreach (var ss in stateStack)
                {
                    if (ss == s.Value)
                        onStack = true;
                }
                if (onStack)
                    continue;
                if (s.Value.OnNetEvent(id, data))
                    return;
            }
        }
		public string GetTopGameStateID()
		{
			if (stateStack_.Count > 0) {
				// Stack.ToArray starts at the top, so index 0 is the same state Peek returns.
				var stateStack = stateStack_.ToArray();
				return stateStack[0].id;
			}
			
			return string.Empty;
		}

		public string GetTopStateName ()
		{
			if (stateStack_.Count > 0) {
				return stateStack_.Peek().id;
			}
			return string.Empty;
		}
		/// <summary>
		/// Builds a path of up to num states from the top, oldest first. Example: top-first [C, B,
		/// A] with num 2 gives "B--&gt;C"; an empty stack or a num of 0 or less gives an empty
		/// string.
		/// </summary>
		public string GetBIState(int num)
		{
			var ret = string.Empty;
			if (stateStack_.Count > 0)
            {
                var state_arr = stateStack_.ToArray();
				for(var i = 0; i < state_arr.Length && i < num; ++i)
				{
					if(i == 0){
						ret = state_arr[i].id;
					}else{
						ret = state_arr[i].id + "-->" + ret;
					}
				}		
			}
			return ret;
		}
        private Dictionary<string, GameState> states_ = new Dictionary<string, GameState>();
        /// <summary>
        /// Holds non-static states; the top one is the current state.
        /// </summary>
        private Stack<GameState> stateStack_ = new Stack<GameState>();
        /// <summary>
        /// Static states currently entered through ActiveState.
        /// </summary>
        private List<GameState> activeStates_ = new List<GameState>();
    }
}
