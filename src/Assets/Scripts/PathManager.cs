/*
 * Turns the transforms under this object into an ordered list of path points and looks them up by
 * index. Awake builds pathList from every descendant transform except this one, in the order
 * GetComponentsInChildren returns them, then pathIndexMap maps 0..n-1 to the same transforms.
 * Lookups and target picking read the map; the editor gizmo draws the list as a polyline.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathManager : MonoBehaviour 
{
	/// <summary>
	/// Public copy of the map size, refreshed every FixedUpdate.
	/// </summary>
	public int Count;
	public Color lineColor = Color.yellow; 
	public Color gizmoColor = Color.white; 
	private List<Transform> pathList = new List<Transform> ();
	private Dictionary<int, Transform> pathIndexMap = new Dictionary<int, Transform>();

	public int GetCount() {
		return pathList.Count ;
	}

	/// <summary>
	/// Linear scan of the map; -1 means the transform is not a path point.
	/// </summary>
	public int GetIndex(Transform transf)
	{
		if (pathIndexMap.Count>0)
		{
			foreach (KeyValuePair<int, Transform> kvp in pathIndexMap)
			{
				Transform thatTransform = kvp.Value;
				if(thatTransform==transf)
					return kvp.Key;
			}
		}
		return -1 ;
	}

	public Transform GetTransform(int pathId)
	{
		Transform thatTrans ;

		if(pathId>=0 && pathIndexMap.Count>0 && pathIndexMap.TryGetValue(pathId, out thatTrans))
		{
			return thatTrans;
		}

		return null;
	}

	/// <summary>
	/// IDs not in the map fall back to point 0; null comes back when the map is empty or the point
	/// has no PathObj.
	/// </summary>
	public PathObj GetObjectByID(int pathId)
	{
		if(pathIndexMap.Count>0)
		{		
			if(pathIndexMap.ContainsKey(pathId))
			{
				Transform thatTrans = pathIndexMap[pathId];		
				PathObj thatObj = (PathObj) thatTrans.gameObject.GetComponent(typeof(PathObj));
				return thatObj;
			}
			else {
				// Return the first object.
				Transform thatTrans = pathIndexMap[0];
				PathObj thatObj = (PathObj) thatTrans.gameObject.GetComponent(typeof(PathObj));
				return thatObj;
			}
		}
		
		return null;
	}

	public PathObj GetStartObject()
	{
		if (pathList.Count>0) {
			Transform thatTrans = pathList[0];
			if(thatTrans)
			{
				PathObj thatObj = (PathObj) thatTrans.gameObject.GetComponent(typeof(PathObj));
				if(thatObj)
				{
					return thatObj;
				}
			}
		}
		return null ;
	}

	/// <summary>
	/// Returns the point's position, shifted along its right vector in X and Z only when origin is
	/// false: position (10,2,5), right (0,0,1), offSet 3 gives (10,2,8). Unknown IDs use point 0;
	/// an empty map gives Vector3.zero.
	/// </summary>
	public Vector3 PickTargetPoint(int pathId, bool origin, float offSet)
	{
		Transform thatTrans ;
		Vector3 pos = Vector3.zero ;

		if(pathIndexMap.Count>0)
		{		
			if(pathIndexMap.ContainsKey(pathId))
			{
				thatTrans = pathIndexMap[pathId];		
				pos = thatTrans.position;
			}
			else {
				// Return the first object.
				thatTrans = pathIndexMap[0];
				pos = thatTrans.position;
			}

			// Add offset to right/left
			if(!origin)
			{
				pos.x += thatTrans.right.x * offSet ;
				pos.z += thatTrans.right.z * offSet ;
			}

		}
		return pos;
	}
	
	void Awake()
	{
		_updatePathList();
		_updatePathMap();
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	void FixedUpdate () 
	{
		Count = pathIndexMap.Count;
	}

	void _updatePathList()
	{
		// Fills only an empty list, so after Awake the runtime list stays fixed even if children
		// change.
		if (pathList.Count == 0)
		{
			Transform[] pathTransforms = GetComponentsInChildren<Transform>();
			foreach (Transform thatPath in pathTransforms)
			{
				if (thatPath!=transform)
				{
					pathList.Add(thatPath);
				}
			}
			Count = pathList.Count;
		}
	}
	
	void _updatePathMap()
	{
		// Rebuilds when the sizes differ so each key again matches its list position.
		if(pathIndexMap.Count!=pathList.Count) pathIndexMap.Clear();

		if (pathIndexMap.Count==0)
		{
			for (int index = 0;index < pathList.Count;index++){
				pathIndexMap[index] = pathList[index];
			}
			Count = pathIndexMap.Count;
		}
	}

	//> Scene view.
	void OnDrawGizmosSelected()
	{
		// In the Windows editor the list is cleared on each draw so moved or added children show
		// up.
		if(Application.platform == RuntimePlatform.WindowsEditor) {
			pathList.Clear();
		}

		_updatePathList();

		for (int i=0; i<pathList.Count; ++i)
		{
			Vector3 pos = pathList [i].position ;
			if(i>0)
			{
				Vector3 prev = pathList[i-1].position;
				Gizmos.color = lineColor ;
				Gizmos.DrawLine(prev, pos);
				Gizmos.color = gizmoColor ;
				Gizmos.DrawWireSphere(pos, 0.5f) ;
			}
			else if(i==0)
			{
				Gizmos.color = gizmoColor ;
				Gizmos.DrawWireSphere(pos, 0.5f) ;
			}
		}
	}
}
