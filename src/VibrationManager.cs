/*
 * Sends vibration commands to hand devices over a serial port, spacing them out in time.
 * SendVibration builds a short text command, a hand digit followed by a duration code, and queues
 * it with the time it was queued. While in RUN, Update writes the oldest command at most once
 * every _minTimeBetweenVib seconds. Commands that have waited _maxDelayTime or longer are dropped
 * rather than sent late. Init must open the port before writes can succeed; CloseStream closes it.
 */
using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VibrationManager : MonoBehaviour {
    public static VibrationManager Instance;

    /// <summary>
    /// A queued command and the Time.time at which it was queued.
    /// </summary>
    public class VibData {
        public string _Msg;
        public float _Timestamp;

        public VibData(string m, float t)
        {
            _Msg = m;
            _Timestamp = t;
        }
    }

    public enum STATE {
        IDLE,
        RUN
    }

    [SerializeField]
    float _minTimeBetweenVib;

    [SerializeField]
    float _maxDelayTime;

    SerialPort _stream;

    public SerialPort Stream
    {
        get { return _stream; }
        set { _stream = value; }
    }

    string _currentHandMsg;

    float _timer;

    STATE _state;

    List<VibData> _vibDataList;
    int auxIndex;


    public enum VIB_DUR {
        VSHORT,
        SHORT,
        SHORT_PLUS,
        SHORT_MEDIUM,
        MEDIUM,
        MEDIUM_PLUS,
        LONG,
        VLONG
    };

    public VibrationManager()
    {
        // Port name and baud rate are fixed here; Init opens the port.
        Stream = new SerialPort("COM3", 9600);
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate is destroyed immediately, before its Start can call Init.
            DestroyImmediate(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The full gap lets the first command go out on the next Update.
        _timer = _minTimeBetweenVib;
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        // The timer also runs while idle, so the gap since the last write still holds.
        _timer += Time.deltaTime;
        if(_state == STATE.RUN)
        {

            if(_timer >= _minTimeBetweenVib)
            {
                // If the oldest command is already too old, every stale command is discarded; the
                // queue stops only when nothing fresher is left.
                if (Time.time - _vibDataList[0]._Timestamp >= _maxDelayTime)
                {

                    _vibDataList.RemoveAll(vb => Time.time - vb._Timestamp >= _maxDelayTime);
                    if (_vibDataList.Count == 0)
                        _state = STATE.IDLE;
                }
                else
                {
                    // A failed write is only logged; the command is removed either way.
                    try
                    {
                        Stream.Write(_vibDataList[0]._Msg);
                    }
                    catch
                    {
                        Debug.LogWarning("Coulnd't write on Stream!");
                    }
                    _vibDataList.RemoveAt(0);
                    // Restarting the timer enforces the gap before the next command.
                    _timer = 0;
                    if (_vibDataList.Count == 0)
                    {
                        _state = STATE.IDLE;
                    }
                }

            }

        }
    }

    public bool Init()
    {
        bool success = true;

        if (_vibDataList == null)
        {
            _vibDataList = new List<VibData>();
        }
        else
        {
            // Re-running Init empties the queue before opening the port again; it returns false
            // whenever Open throws.
            _vibDataList.Clear();
        }
        try
        {
            Stream.Open();

        }
        catch
        {
            success = false;
        }

        return success;
    }

    public void SendVibration(bool left, VIB_DUR vib_dur = VIB_DUR.MEDIUM)
    {
        Debug.Log("SendVibration");
        // The command is the hand digit then a duration code: left with SHORT gives "11", and
        // right with VLONG gives "28".
        _currentHandMsg = left ? "1" : "2";

        switch (vib_dur)
        {
            case VIB_DUR.VSHORT:
                _currentHandMsg += "0";
                break;
            case VIB_DUR.SHORT:
                _currentHandMsg += "1";
                break;
            case VIB_DUR.SHORT_PLUS:
                _currentHandMsg += "2";
                break;
            case VIB_DUR.SHORT_MEDIUM:
                _currentHandMsg += "3";
                break;
            case VIB_DUR.MEDIUM:
                _currentHandMsg += "4";
                break;
            case VIB_DUR.MEDIUM_PLUS:
                _currentHandMsg += "5";
                break;
            case VIB_DUR.LONG:
                _currentHandMsg += "6";
                break;
            case VIB_DUR.VLONG:
                _currentHandMsg += "8";
                break;
           
        }
        _vibDataList.Add(new VibData(_currentHandMsg,Time.time));

        _state = STATE.RUN;
            
    }

    public void SendVibration(bool left,string duration)
    {
        
        _currentHandMsg = left ? "1" : "2";
        

        // Same queueing, but the caller supplies the duration code text that follows the hand
        // digit.
        _vibDataList.Add(new VibData(_currentHandMsg+duration, Time.time));

        _state = STATE.RUN;

    }

    public void CloseStream()
    {
        if (Stream.IsOpen)
            Stream.Close();
    }
}
