using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using IIRC.AdaptiveDifficultyComputation;
using IIRC.Biomechanics;
using IIRC;
using System.Globalization;
using System.ComponentModel;
using UnityEngine;

public class IRC_Proxy:Singleton<IRC_Proxy> {
    
    public bool simulationResolved {
        get;
        private set;
    }

	/// <summary>
	/// IRC's ADC module interface reference
	/// </summary>
	private IAdaptiveDifficultyComputation IRC_DifficultyComputationConnection;
	/// <summary>
	/// IRC's core interface reference. Used to general purposes e.g game settings
	/// </summary>
	private IIRCConnection IRCConnectionGeneric;
	/// <summary>
	/// Holds the current game settings
	/// </summary>
    public GameSettings gameSettings { get; private set; }
	private ListDictionary pe_InputToIRC = new ListDictionary();
	/// <summary>
	/// Dictionary holding the latest DMs retrieved from IRC
	/// </summary>
	private ListDictionary dm_OutputFromIRC = new ListDictionary();	
	private Dictionary<string,float> pes;
	private Dictionary<string,float> dms;

	public bool thinking;
	private bool allowQuit; 

	/// <summary>
	/// Inittialize IRC and perfomance estimator synchronization
	/// This MUST be called AFTER the constructor method
	/// </summary>
	public void Awake_IRC(){		
        this.simulationResolved = false;
        Thread.CurrentThread.CurrentCulture=new System.Globalization.CultureInfo("en-US");
        
        try{
            Awake_Proxy_Generic();
            Awake_Proxy_ADC();
            Awake_Biomechanics();
        } catch (Exception e) {
            UnityEngine.Debug.Log ("Unable to Conect to IRC"+e);
        }        
	}

    void OnApplicationQuit() {
        StartCoroutine("DelayedQuit");
        if (!allowQuit) {
            UnityEngine.Application.CancelQuit();
        }
    }

    IEnumerator DelayedQuit() {
        allowQuit = true;
        if (!simulationResolved) {
            this.IRCConnectionGeneric.SimulationCompleted();
        }
        yield return null;
        UnityEngine.Application.Quit();
    }	

	/// <summary>
	/// Initialize IRC' ADC connection
	/// </summary>
	private void Awake_Proxy_ADC() {
        try {
            this.IRC_DifficultyComputationConnection = (IAdaptiveDifficultyComputation)Activator.GetObject(typeof(IAdaptiveDifficultyComputation), "tcp://localhost:18083/DifficultyComputation.rem");    
        } catch (Exception e) {
            UnityEngine.Debug.Log(e);
        } 
		this.dms=new Dictionary<string, float>();
		this.pes=new Dictionary<string,float>();
	}

	/// <summary>
	/// Ask IRC to perfom a  DC  
    /// 1) Send pe's to IRC
    /// 2) Ask the exercise model to calculate a solution
    /// 3) Retrieves thbe solution from IRC
	/// </summary>
	public void PerformDifficultyComputation() {        
        this.dm_OutputFromIRC=this.IRC_DifficultyComputationConnection.ComputeDifficulty(this.pe_InputToIRC);
    }

    public bool IsThinking() {
        return this.thinking;
    }

    public void PerformDifficultyComputationSync() {
        this.thinking = true;
        BackgroundWorker bw = new BackgroundWorker();
        bw.WorkerReportsProgress = false;
        bw.DoWork += (object o, DoWorkEventArgs args) => {
            this.dm_OutputFromIRC = this.IRC_DifficultyComputationConnection.ComputeDifficulty(this.pe_InputToIRC);
        };

        bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
            if (args.Error != null) UnityEngine.Debug.Log(args.Error.Message);
            this.thinking = false;
        };

        bw.RunWorkerAsync();
    }
    

	/// <summary>
	/// Share a Performance estimator to IRC class
	/// </summary>
	/// <param name="key">
	/// Key to be used when addressing this PE.
	/// </param>	
	public void PushPerformanceEstimator(string key, float value=0.5f) {
		try{
            this.pe_InputToIRC.Add(key,value);
			this.IRC_DifficultyComputationConnection.PushPerformanceEstimator(key);
		}catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}
	}

	/// <summary>
	/// Share a Difficulty Modulator to IRC class
	/// </summary>
	/// <param name="key">
	/// Key to be used when addressing this DM.
	/// </param>
	public void PushDifficultyModulator(string key,float value=0.5f) {
        if (!this.dm_OutputFromIRC.Contains(key)) {
            this.dm_OutputFromIRC.Add(key, value);
        }
        try {
            this.IRC_DifficultyComputationConnection.PushDifficultyModulator(key, value);
		} catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}
	}



    public float getDifficultyModulatorValue(string dmKey) {
        float value = float.NaN;
        try {
            value = Convert.ToSingle(IRC_Proxy.Instance.dm_OutputFromIRC[dmKey] ?? value);
		} catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}
        return value;
    }

	/// <summary>
	/// Set the value of a pe.
	/// </summary>
	/// <param name='peKey'>
	/// Pe key.
	/// </param>
	/// <param name='peValue'>
	/// Pe value.
	/// </param>
	public void setPerformanceEstimatorValue(string peKey, float peValue) {
		try{
            IRC_Proxy.Instance.pe_InputToIRC[peKey] = Mathf.Clamp01(peValue);
		}catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}
	}

	/// <summary>
	/// Connectes a PE to a DM in a 1-to-1 relation in which this PE is always
	/// going to determine the difficulty of this particular DM.
	/// </summary>
	/// <param name='pe'>
	/// Pe.
	/// </param>
	/// <param name='dm'>
	/// Dm.
	/// </param>
	public void pushDirectRelation(string pe,string dm) {
		try{
			this.IRC_DifficultyComputationConnection.CreateDirectRelation(pe,dm);
		}catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}		
	}

    public void SelectADCAlgorithm(ADC_Strategies _ADCStrategy) {
        try {
            this.IRC_DifficultyComputationConnection.SetADCStrategy(_ADCStrategy);
		} catch(Exception e) {
			UnityEngine.Debug.Log(e.Message);
		}	
    }

    public void SaveADCParms()              {
        this.IRC_DifficultyComputationConnection.SaveBaseline();
    }

    public void RecoverADCParams() {
        this.dm_OutputFromIRC= this.IRC_DifficultyComputationConnection.RecoverBaseline();
    }

    public void SetTargetPerformance(float p) {
        this.IRC_DifficultyComputationConnection.SetTargetPerformance(p);
    }

    //Biomechanics

        private void Awake_Biomechanics() {
        }


        /// <summary>
        /// Get the mapped Biomechanical values into H-anim.
        /// </summary>
        /// <param name="messages">reference to a collection of biomechanical messages stated in IRC. Must be a Queue object because of n intrisec 
        /// behavior happening at IRC-side, a queue estructure is important to ensure the correct data integration.  </param>
        public void GetBiomechanicalModel(ref System.Collections.Queue messages) {
            IIRC.Biomechanics.IBiomechanics proxy = (IIRC.Biomechanics.IBiomechanics)Activator.GetObject(typeof(IIRC.Biomechanics.IBiomechanics), "tcp://localhost:18082/BiomechanicalModel.rem");
            if(proxy == null){
                return;                
            }
            try {
                proxy.Map_H_Anim2(ref messages);
            } catch (Exception e) {
                UnityEngine.Debug.Log("Exception "+e.Message);
            }
        }




    //-- Generic proxy

        /// <summary>
        /// Gets the patient's paretic side from the configuration file
        /// </summary>
        public PareticSide pareticSide{ get; private set;}
        /// <summary>
        /// Gets the patient's gender stated on configuration file
        /// </summary>
        public Gender gender {get; private set;}

        private void Awake_Proxy_Generic() {
            this.IRCConnectionGeneric = (IIRCConnection)Activator.GetObject(typeof(IIRCConnection), "tcp://localhost:18083/IRCConnection.rem");

			this.gameSettings=IIRC.ObjectSerializer.DeSerializeObject<GameSettings>(this.IRCConnectionGeneric.getConfigFilePath()+"\\Config.xml");

            pareticSide = PareticSide.Unknows;
            gender = Gender.Unknows;
			try{
				pareticSide=this.IRCConnectionGeneric.getPareticSide();
				gender=this.IRCConnectionGeneric.getPatientGender();
			}catch{
				throw new Exception("A session must be goin on in order to assign a context.");
			}

        }
	
	    /// <summary>  
	    /// Sends a connectivity test message 
	    /// </summary>
	    /// <returns> Returns 0 when sucessfull </returns>
	    public int TestConnectivity(string msg) {
		     return this.IRCConnectionGeneric.TestConnectivity(msg);
	    }	

	    /// <summary>
	    /// Sends a simulation completed message
	    /// </summary>
	    public void SimulationCompleted(){
		    this.IRCConnectionGeneric.SimulationCompleted();
            this.simulationResolved = true;
	    }

	    /// <summary>
	    /// Sends a simulation aborted message
	    /// </summary>
	    public void SimulationAborted(){
		    this.IRCConnectionGeneric.SimulationAborted();
            this.simulationResolved = true;
	    }

	    /// <summary>
	    /// Get the local session ID and user nickname
	    /// </summary>
	    public void GetLocalSessionID(out string nickname, out string gameID){
            nickname = string.Empty;
            gameID = string.Empty;
		    var chars=new char[]{' ','=',';'};
		    var pairs=this.IRCConnectionGeneric.getLocalSessionId().Split(chars);
            try {

                nickname = pairs[1];
                gameID = pairs[3];
            } catch {
                
            }
		    
	    }

	    /// <summary>
	    /// Returns the current session tracking mode
	    /// </summary>
	    public TrackingMode GetCurrentTrackingMode(){
		    return this.IRCConnectionGeneric.GetCurrentTrackingMode();
	    }

	    /// <summary>
	    /// Save this config file to the shared IRC directory
	    /// </summary>
	    public void OverwriteSettings(GameSettings gs){
		    this.IRCConnectionGeneric.overwriteConfigFile(gs);
	    }

	    /// <summary>
	    /// Tells the Mims to Pause
	    /// </summary>
	    public void PauseLogging(){
		    this.IRCConnectionGeneric.PauseLogging();
	    }

	    /// <summary>
	    /// Tells MIMS to Play
	    /// </summary>
	    public void StartLogging(){
		    this.IRCConnectionGeneric.StartLogging();
	    }

	    /// <summary>
	    /// Sends a legend that is associeted to an eventLog.
	    /// Registering GPEs will allow a better visualization at the hsitory visualization module (Diagnostic Panel)
	    /// </summary>
	    /// <param name='key'>
	    /// Key.
	    /// </param>
	    /// <param name='legend'>
	    /// Legend.
	    /// </param>
	    public void RegisterGamePlayEventLegend(string key, string legend){
		    this.IRCConnectionGeneric.RegisterGamePlayEventLegend(key,legend);
	    }

	    /// <summary>
        /// Sends a legend that is associeted to an eventLog.
        /// Registering GPEs will allow a better visualization at the hsitory visualization module (Diagnostic Panel)
        /// </summary>
	    /// <param name='key'>
	    /// Key.
	    /// </param>
	    /// <param name='message'>
	    /// Message.
	    /// </param>
	    public void RegisterGamePlayEvent(string key, string message){
		    this.IRCConnectionGeneric.RegisterGamePlayEvent(key,message);
	    }	

	
	    public void ApplyLogSettings(ulong sections){
		    this.IRCConnectionGeneric.ApplyLogSettings(sections);
	    }

        public void RegisterMIMSEntry(string _key, string _value) {
            try {
                IIRC.Diagnostics.IDiagnostics proxy = (IIRC.Diagnostics.IDiagnostics)Activator.GetObject(typeof(IIRC.Diagnostics.IDiagnostics), "tcp://localhost:18083/IRCConnection.rem");
                proxy.RecordDiagnosticIndex(_key,_value);          
            } catch (Exception e) {
                UnityEngine.Debug.Log(e);
            }
        }

	    public bool StoreCustomProfileParameter(string _key,string _value){
            return this.IRCConnectionGeneric.StoreCustomProfileParameter(_key,_value);
	    }

	    public string GetCustomProfileParameter(string _key)  {
            return this.IRCConnectionGeneric.GetCustomProfileParameter(_key);
	    }

	    public void GetSessionDuration(out int sessionDuration)  {
            Int32.TryParse(IRC_Proxy.Instance.GetCustomProfileParameter("sessionDuration"), out sessionDuration);
	    }

	    public void GetPreviousScores(out int[] scores) {
		    var numbers = IRC_Proxy.Instance.GetCustomProfileParameter("previousScores");
		    var indiv= numbers.Split(" ".ToCharArray());
		    scores = new int[indiv.Length];
		    for(int i=0; i < indiv.Length; i++){
			    Int32.TryParse(indiv[i],out scores[i]);
		    }
	    }


	    public void SendAssessment(string content){
            IRC_Proxy.Instance.StoreCustomProfileParameter("assessment", content);
	    }	
        
}
