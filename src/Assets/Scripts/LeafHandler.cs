/*
 * Empty component; both its Start and Update do nothing.
 */
using UnityEngine;

public class LeafHandler : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
