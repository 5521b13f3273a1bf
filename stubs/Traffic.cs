// Stand-in for the traffic system's AI and wheel (TSTrafficAI, TSSimpleCar_Wheel): the hooks and
// values that the scripts use. The host calls the AI's delegates and sets the wheels' compression.
using UnityEngine;

public class TSTrafficAI : MonoBehaviour
{
    public delegate void AIUpdate(float steering, float brake, float throttle, bool isUpSideDown);
    public delegate void SpeedQuery(out float speed);
    public AIUpdate OnUpdateAI;
    public SpeedQuery UpdateCarSpeed;
}

public class TSSimpleCar_Wheel : MonoBehaviour
{
    public float compression;
    public float AntiRollBarForce;
}
