// Stand-in for the Realistic Car Controller plug-in: its shared settings, camera and car controller,
// holding what the scripts set and read. No car is driven.
using UnityEngine;

public class RCC_Settings
{
    static RCC_Settings instance;
    public static RCC_Settings Instance => instance ??= new RCC_Settings();
    public bool useAccelerometerForSteering;
    public bool useSteeringWheelForSteering;
}

public class RCC_CarControllerV3 : MonoBehaviour
{
    public float speed;
    public float maxspeed;
    public bool engineRunning = true;
    public void KillEngine() => engineRunning = false;
    public void StartEngine() => engineRunning = true;
}

public class RCC_Camera : MonoBehaviour
{
    public RCC_CarControllerV3 playerCar;
    public void SetPlayerCar(GameObject car) => playerCar = car.GetComponent<RCC_CarControllerV3>();
}

public class RCC_CameraConfig : MonoBehaviour
{
    public AudioSource doorSound;
}
