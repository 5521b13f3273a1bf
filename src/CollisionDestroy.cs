using UnityEngine;

/// <summary>
/// Sits on the bus and hands each trigger it drives into to the scene's GamePlay. A collected ring
/// is destroyed, so that it counts once.
/// </summary>
public class CollisionDestroy : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        FindObjectOfType<GamePlay>().GetValueOnCollision(other.tag, other.transform);
        if (other.tag == "CheckPoint")
        {
            Destroy(other.gameObject);
        }
    }
}
