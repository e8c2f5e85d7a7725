/*
 * Component holding a NavNodeType, an IgnoreLightPropes flag and a YOffset.
 */
using UnityEngine;

public class Volume : MonoBehaviour
{
    public NavNodeType VolumeType;
    public bool IgnoreLightPropes;
    public float YOffset;
}
