/*
 * Animates the environment map of a TextMeshPro material. Awake caches the TextMeshPro component,
 * and Start launches a coroutine that loops forever. Each frame the coroutine rebuilds the
 * environment matrix from a time-based angle.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class AnimateTextMesh : MonoBehaviour
{
    //--------------------------------------------------------------------------
    #region Members

    private TextMeshPro _textMesh;

    public float Speed = 1.0f;

    #endregion // Members



    //--------------------------------------------------------------------------
    #region MonoBehaviour

    public void Awake()
    {
        _textMesh = GetComponent<TextMeshPro>();
    }

    public void Start()
    {
        StartCoroutine(Run());
    }

    #endregion // MonoBehaviour



    //--------------------------------------------------------------------------
    #region Protected

    private System.Collections.IEnumerator Run()
    {
        while (true)
        {
            // Speed scales the wrapped time. For example, a wrapped value of 90 with Speed 2 gives
            // 180 degrees about the up axis.
            float angle = Time.time.WrapValue(0.0f, 360.0f, WrapMode.PingPong) * Speed;
            Vector3 vRotation = _textMesh.fontMaterial.GetVector(ShaderUtilities.ID_EnvMatrixRotation);
            // The angle is added to the rotation stored in the material, but that stored vector is
            // never written back, so the offset does not build up from frame to frame.
            vRotation += Vector3.up * angle;
            Matrix4x4 m_EnvMapMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(vRotation), Vector3.one);
            _textMesh.fontMaterial.SetMatrix(ShaderUtilities.ID_EnvMatrix, m_EnvMapMatrix);
            yield return null;
        }
    }

    #endregion // Protected

}
