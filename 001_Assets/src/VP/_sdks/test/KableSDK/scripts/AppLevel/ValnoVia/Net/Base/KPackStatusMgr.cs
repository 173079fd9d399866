/*
 * Tracks a cyclic step counter for a step-by-step packet decoder, together with how many bytes
 * each step needs before it may run. The counter wraps to 0 on reaching MaxStep, and a size set
 * for a step stays until it is overwritten.
 */
using UnityEngine;

namespace ValnoVia.Net{
	public class KPackStatusMgr
	{
        public KPackStatusMgr()
        {
        }
		
		#region FIELD
        protected int _curStep;
        protected int _maxStep;

        protected int[] _stepSize;
        /// <summary>
        /// Setting MaxStep reallocates the size table and discards every earlier step size, so it
        /// must be set before SetStepSize.
        /// </summary>
        public int MaxStep{
			set{
                _maxStep = value;
                _stepSize = new int[_maxStep];
			}get{
				return _maxStep;
			}
		}
        
        public int CurStep{
			get{
				return _curStep;
			}
		}
		#endregion
		
        #region Step Method
        public void ResetStep(){
        	_curStep = 0;
        }
        
        /// <summary>
        /// Wraps to 0 rather than taking the remainder: with MaxStep 3, step 2 plus 2 gives 0, not
        /// 1.
        /// </summary>
        public void NextStep(int n = 1){
        	_curStep += n;
        	if(_curStep >= _maxStep){
        		_curStep = 0;
        	}
        }
        
        /// <summary>
        /// you could have chek i is firstStep or lastStep
        /// </summary>
        public bool ISFirst{
        	get{
        		return _curStep == 0;
        	}
        }
        public bool ISLast{
        	get{
        		return _curStep == _maxStep - 1;
        	}
        }
        #endregion
        
        
        #region temp val step
        /// <summary>
        /// set the tempreat var until NextStep
        /// </summary>
        /// <param name="size">Size.</param>
        public void SetStepSize(int size,int step = -1){
        	
        	// By default targets the step after the current one, wrapping around; with MaxStep 2
        	// and current step 1 this sets step 0.
        	if(step < 0 ) step = (_curStep + 1) % _maxStep;
        	
        	_stepSize[step] = size;
        }
        
        public int GetStepSize(int step = -1){
        	if(step < 0) step = _curStep;
        	
        	return _stepSize[step];
        }
        #endregion
        
	}
}
