using UnityEngine;

public class SortingLayerSet : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        // This needs a MeshRenderer on the same object; the mesh is drawn on the Effect layer.
        MeshRenderer mesh = GetComponent<MeshRenderer>();
        mesh.sortingLayerName = "Effect";
        mesh.sortingOrder = 0;
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
