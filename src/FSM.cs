/*
 * Implements a finite state machine where states, inputs and transitions are registered by string
 * label, and each Evaluate call moves it at most one step. Callers build it with pushState,
 * pushInput and the push*Transition methods, then call Start, which resets to the reset state and
 * lets Evaluate run. Activate_Input and Deactivate_Input set flags that Evaluate reads on its next
 * call. Input-driven transitions are checked first and default transitions only if none fired;
 * every move raises changed, while Reset raises reset. All lookups go through four Hashtables
 * keyed by label, and states are compared by reference.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// State Machine that inherits from ScriptableObject class in order to save templates to files
/// </summary>
public class FSM : ScriptableObject {
	
	/// <summary>
	/// A TRIGGER input is cleared by Evaluate as soon as it fires a transition; a SWITCH input
	/// keeps its status until Deactivate_Input is called.
	/// </summary>
	public enum INPUT_TYPE {
		TRIGGER,
		SWITCH
	};
	
	/// <summary>
	/// General input class with associated information
	/// </summary>
	private class Input {
		
		/// <summary>
		/// One Input instance is stored in inputList and shared by every Transition that uses it,
		/// so a status change is seen by all of them.
		/// </summary>
		public INPUT_TYPE InputType;
		
		public bool status;
		
		public Input(INPUT_TYPE _InputType) {
			InputType = _InputType;

			status = false;
		}

		public Input(INPUT_TYPE _InputType, bool _init_status) {
			InputType = _InputType;
			
			status = _init_status;
		}
		
		/// <summary>
		/// Sets status to true; activating an input that is already active changes nothing.
		/// </summary>
		public void activate() {

			if (!status) {

			status = true;
			}
		}
		
		public void deactivate() {

			if(status) {

				status = false;

			}

		}
	}

	/// <summary>
	/// State class
	/// </summary>
	private class State {

		/// <summary>
		/// A state carries no data: it is identified only by object reference, and its label exists
		/// only as its key in stateList.
		/// </summary>
		public State() {

		}

	}

	/// <summary>
	/// Transition class (normal transitions)
	/// </summary>
	private class Transition {
		
		/// <summary>
		/// State which this transition comes from
		/// </summary>
		public FSM.State source;
		
		/// <summary>
		/// State which this transition goes to
		/// </summary>
		public FSM.State destination;
		
		/// <summary>
		/// Input which causes this transition to advance
		/// </summary>
		public Input activationInput;

		/// <summary>
		/// Should the activation input be >> inverted <<
		/// that is if it is not active does the transition actually occur..
		/// </summary>
		public bool inverted;
		
		/// <summary>
		/// _sign becomes inverted: with false the transition fires while the input is active, with
		/// true it fires while the input is inactive.
		/// </summary>
		public Transition(FSM.State _StateFrom, FSM.State _StateTo, Input _ActiveInput, bool _sign) {
			source = _StateFrom;
			destination = _StateTo;
			activationInput = _ActiveInput;
			inverted = _sign;
		}
	}

	/// <summary>
	/// Default transition class. (does not need an input)
	/// </summary>
	private class DefaultTransition {
		
		/// <summary>
		/// State which this transition comes from
		/// </summary>
		public FSM.State source;
		
		/// <summary>
		/// State which this transition goes to
		/// </summary>
		public FSM.State destination;
		
		
		public DefaultTransition(FSM.State _StateFrom, FSM.State _StateTo) {
			source = _StateFrom;
			destination = _StateTo;
		}
	}

	/// <summary>
	/// All the inputs added to this FSM
	/// </summary>
	private Hashtable inputList;

	/// <summary>
	/// All the states added to this FSM
	/// </summary>
	private Hashtable stateList;

	/// <summary>
	/// All the transitions added to this FSM
	/// </summary>
	private Hashtable transitionList;

	/// <summary>
	/// Transitions that need no input, keyed as "from-&gt;FSM_Default_-&gt;to"; Evaluate looks at
	/// them only when no input transition fired.
	/// </summary>
	private Hashtable defaultTransitionList;
	
	/// <summary>
	/// The state at which the FSM should begin
	/// </summary>
	private FSM.State ResetState;

	/// <summary>
	/// The current state of the FSM
	/// </summary>
	private FSM.State CurrentState;

	/// <summary>
	/// Starts empty and STOPPED, so Evaluate does nothing and CurrentState stays null until Start
	/// is called.
	/// </summary>
	public FSM() {
		inputList = new Hashtable();
		stateList = new Hashtable();
		transitionList = new Hashtable();
		defaultTransitionList = new Hashtable();

		/// this is to set the FSM to STOPPED state
		/// By default unless we change this status in runtime 
		/// this FSM will remain in this state forever
		fsm_status = FSM_STATES.STOPPED;

	}

	/// <summary>
	/// We need this to be able to monitor the FSM and find out when a state change is occuring...
	/// This serves as our monitoring feature...
	/// </summary>
	public event StatusChanged changed;

	/// <summary>
	/// Raised by Reset, with the reset state's label in stateFrom, an empty stateTo and "RESET" as
	/// the input.
	/// </summary>
	public event StatusChanged reset;

	public void Evaluate() {

		

		/// Return if the FSM is:
		/// 1) Stopped
		/// 2) Paused.
		if (fsm_status == FSM_STATES.STOPPED || fsm_status == FSM_STATES.PAUSED)
			return;

		/// Let's go over different possibilities for the current state
		/// 1) Default transition
		/// 2) Trigger transition
		/// 3) Switch transition

		/// transition loop..
		foreach ( DictionaryEntry b in transitionList) {
			
			Transition T = b.Value as Transition;
			
			// Hashtable enumeration order is unspecified, so when several transitions leave the
			// current state with usable inputs, insertion order does not decide which one fires.
			if(T.source == CurrentState) {
				
				// The inner loop looks for the inputList entry that is this transition's input
				// object, so its label key can be reported in the event args.
				foreach ( DictionaryEntry _in in inputList) {

					// The test In.status != T.inverted fires a normal transition when status is
					// true and an inverted one when status is false; e.g. status false with
					// inverted true gives false != true, so the transition fires.
					Input In = _in.Value as Input;

					// HERE WE DO OUR LOGIC CHECKING
					if(In == T.activationInput && In.status != T.inverted) {


						// YES..
						// WE found a valid transition..
						// We transit..
						
						CurrentState = T.destination;
						// call our callback..
						StatusChangedEventArgs cb = new StatusChangedEventArgs();
						// Assign...
						cb.stateFrom 	= getStateLabel(T.source);
						cb.stateTo 		= getStateLabel(T.destination);
						cb.input		= _in.Key.ToString();
						// Call...
						changed?.Invoke(cb);
						// reset the trigger..
						if ( In.InputType == INPUT_TYPE.TRIGGER )
						{
							// Only TRIGGER inputs are consumed; a SWITCH input stays active and
							// can fire again from the state just reached on the next Evaluate.
							In.deactivate();
						}
						
						// Done...
						return;

					}

				}

			}

		}

		/// If no transition found then search for possible default transition
		foreach ( DictionaryEntry d in defaultTransitionList) {
			
			// Reached only when no input transition fired; the first default transition found from
			// the current state fires and reports "FSM_DEFAULT" as its input.
			DefaultTransition DT = d.Value as DefaultTransition;
			
			if( DT.source == CurrentState) {

				CurrentState = DT.destination;
				/// call to our callback..
				StatusChangedEventArgs cb = new StatusChangedEventArgs();
				/// Assign...
				cb.stateFrom 	= getStateLabel(DT.source);
				cb.stateTo 		= getStateLabel(DT.destination);
				cb.input		= "FSM_DEFAULT";
				/// Call...
				changed?.Invoke(cb);

				/// Done...
				return;

			}

		}


	}

	/// <summary>
	/// Looks the input up by label and sets it; the effect comes on the next Evaluate, not
	/// immediately.
	/// </summary>
	public void Activate_Input(string _label) {

		Input _in = inputList[_label] as Input;

		_in.activate();

	}

	public void Deactivate_Input(string _label) {
		
		Input _in = inputList[_label] as Input;
		
		_in.deactivate();
		
	}

	/// <summary>
	/// Call this method to reset the FSM
	/// </summary>
	public void Reset() {
		
		// stateFrom is read after CurrentState is reassigned, so it holds the reset state's label
		// rather than the state that was left.
		CurrentState = ResetState;

		/// callback..
		StatusChangedEventArgs cb = new StatusChangedEventArgs();
		cb.stateFrom 	= getStateLabel(CurrentState);
		cb.stateTo 		= string.Empty;
		cb.input		= "RESET";
		reset?.Invoke(cb);

		if(trace)
			Debug.Log("FSM Reset. State:" + getStateLabel(CurrentState));

	}

	/// <summary>
	/// From STOPPED, Start resets and then marks STARTED; from PAUSED it resumes and keeps
	/// CurrentState; when already STARTED it does nothing.
	/// </summary>
	public void Start() {

		/// if the FSM is loaded after creation or it is just stopped,
		if(fsm_status == FSM_STATES.STOPPED) {
			Reset();
			fsm_status = FSM_STATES.STARTED;
		} else {
			if(fsm_status == FSM_STATES.PAUSED)
				fsm_status = FSM_STATES.STARTED;
		}

	}
	
	/// <summary>
	/// Call this method after creating a new FSM using the constructor,
	/// it creates a new input and adds it to the list
	/// 
	/// NOTE:
	/// Inputs can be triggers or switches...
	/// </summary>
	public void pushInput(string _label, INPUT_TYPE _Type) {

		// Hashtable.Add throws on a duplicate key; the catch logs it and keeps the input that was
		// added first.
		try 
		{
			Input _in = new Input(_Type);
			inputList.Add(_label, _in);
		}
		catch
		{
			Debug.LogError("Input label \"" + _label + "\" already exists.");
		}
	}
	
	/// <summary>
	/// Callback callable to the user to set the reset state..
	/// </summary>
	/// <param name="_label">State Label.</param>
	public void SetResetState (string _label) {

		// An unknown label is ignored and the previous reset state stays in place.
		if (stateList[_label] != null)
			ResetState = stateList[_label] as State;

	}

	/// <summary>
	/// This method returns the label of any state given its internal state handle..
	/// </summary>
	/// <returns>The state label.</returns>
	/// <param name="_state">State handle.</param>
	private string getStateLabel(State _state) {
		// Linear search by reference over stateList; returns null when the state is not
		// registered, e.g. CurrentState before the first Reset.
		foreach ( DictionaryEntry s in stateList) {
			if(s.Value == _state)
				return s.Key as string;
		}

		return null;
	}

	public string getCurrentStateLabel() {
		return getStateLabel(CurrentState);
	}
	
	/// <summary>
	/// Call this method to add new states to the FSM
	/// </summary>
	public void pushState(string _label) {

		try 
		{
			stateList.Add(_label, new State());
			// The first state pushed becomes the reset state by default; SetResetState can change
			// it later.
			if(stateList.Count == 1)
				ResetState = stateList[_label] as State;

		}
		catch
		{
			Debug.LogError("State label \"" + _label + "\" already exists.");
		}
	}

	/// <summary>
	/// Adds a transition from a state to state without an input needed.
	/// </summary>
	public void pushDefaultTransition(string _StateFromLabel, string _StateToLabel) {
		
		string _Label = _StateFromLabel + "->FSM_Default_->" + _StateToLabel;

		try 
		{
			State _SFrom = stateList[_StateFromLabel] as State;
			State _STo = stateList[_StateToLabel] as State;

			defaultTransitionList.Add(_Label, new DefaultTransition(   _SFrom, _STo));
		}  catch {
			Debug.LogError("Transition label \"" + _Label + "\" already exists.");
		}
	}
	
	/// <summary>
	/// Push the transition.
	/// </summary>
	public void pushTransition(string _StateFromLabel, string _StateToLabel, string _ActiveInputLabel) {
		
		// The label joins both states and the input, e.g. "Idle->go->Run", so a given
		// from/to/input can be pushed only once, while the inverted form gets a separate "(I)"
		// label and can coexist.
		string _Label = _StateFromLabel + "->" + _ActiveInputLabel + "->" + _StateToLabel;

		try 
		{
			// The states and the input have to be pushed first, since all three are fetched by
			// label.
			State _SFrom = stateList[_StateFromLabel] as State;
			State _STo = stateList[_StateToLabel] as State;
			Input _TIn = inputList[_ActiveInputLabel] as Input;
			
			transitionList.Add(_Label, new Transition(_SFrom, _STo, _TIn, false));
		}
		catch
		{
			Debug.LogError("Transition label \"" + _Label + "\" already exists.");
		}
	}

	/// <summary>
	/// Push the transition inverted..
	/// </summary>
	public void pushTransitionInv(string _StateFromLabel, string _StateToLabel, string _ActiveInputLabel) {
		
		string _Label = _StateFromLabel + "->(I)" + _ActiveInputLabel + "->" + _StateToLabel;

		try 
		{
			State _SFrom = stateList[_StateFromLabel] as State;
			State _STo = stateList[_StateToLabel] as State;
			Input _TIn = inputList[_ActiveInputLabel] as Input;

			transitionList.Add(_Label, new Transition(_SFrom, _STo, _TIn, true));
		}
		catch
		{
			Debug.LogError("Transition label \"" + _Label + "\" already exists.");
		}
	}
	
	/// <summary>
	/// Delegate type for a callback we can call when something changes..
	/// </summary>
	public delegate void StatusChanged(StatusChangedEventArgs args);

	/// <summary>
	/// This is our event callback structure
	/// </summary>
	public class StatusChangedEventArgs : System.EventArgs {
		
		public StatusChangedEventArgs() {
			
		}
		
		/// <summary>
		/// State From.
		/// </summary>
		public string stateFrom { get; set; }
		/// <summary>
		/// Input...
		/// </summary>
		public string input { get; set; }
		/// <summary>
		/// State To..
		/// </summary>
		public string stateTo { get; set; }
		
	};

	/// <summary>
	/// FSM states.
	/// </summary>
	private enum FSM_STATES {
		/// <summary>
		/// STOPPED is the initial status; Start moves to STARTED, and Evaluate runs only in
		/// STARTED.
		/// </summary>
		STOPPED = 0,
		PAUSED,
		STARTED
	};

	private FSM_STATES fsm_status;

	/// <summary>
	/// When true, Reset logs the state it reset to.
	/// </summary>
	public bool trace;
}
