/*
 * The visible ball: renderers of the body, head and arrow, the animator, the tail, the trail with
 * its holder, and the accessories of each character (slot 0 of each list is "none").
 */
using System;
using UnityEngine;

public class PlayerBody : MonoBehaviour
{
    public SkinnedMeshRenderer Body;
    public Renderer[] AdditionalMeshes;
    public MeshRenderer HeadMesh;
    public MeshFilter HeadMeshFilter;
    public MeshRenderer ArrowMesh;
    public Animator Animator;
    public PlayerAnimationController AnimationController;
    public GameObject Tail;
    public Transform TrailHolder;
    public Trail Trail;

    /// <summary>
    /// Indexed by PlayerSkinCharacter.
    /// </summary>
    public PlayerCharacterAccessories[] Characters;

    [Serializable]
    public class PlayerCharacterAccessories
    {
        public GameObject[] CharacterAccessories;
    }

    public bool HaveAccessory(int characterIndex, int accessoryIndex)
    {
        return characterIndex >= 0 && characterIndex < Characters.Length
               && accessoryIndex >= 0 && accessoryIndex < Characters[characterIndex].CharacterAccessories.Length;
    }

    public void DisableTrail()
    {
        if (Trail != null)
        {
            Trail.gameObject.SetActive(false);
        }
    }
}
