using UnityEngine;

// An opponent car: drives the track's path ("Path" with its PathObj children, in order)
// while the race is started, and keeps the race figures GameCar ranks against:
//	pathCount  : path objects passed since the start (counted as GameCar counts its own),
//	distToNext : distance to the path object after the last one passed.
public class CarAI : MonoBehaviour
{
	// Tuning
	public float speed = 15f;			// cruising speed (units per second)
	public float laneOffset = 0f;		// drive to the right (+) / left (-) of the path objects

	// Race figures (read by GameCar)
	[HideInInspector]
	public int rank = 0;
	[HideInInspector]
	public int pathCount = 0;
	[HideInInspector]
	public float distToNext = 99f;
	[HideInInspector]
	public bool deactivate = false;		// stopped: too far behind, or race over

	// Set by the car's shadow
	[HideInInspector]
	public CarShadow carShadow = null;

	private PathManager pathMgr = null;
	private PathObj pathObjThis = null;	// last path object passed
	private int steerID = 0;				// path object driven to
	private float heightAbovePath = 0f;

	void Awake()
	{
		CarAIManager.Instance.AddCar(this);
	}

	void Start()
	{
		pathMgr = (PathManager)Helpers.GetComponentByName("Path", typeof(PathManager));
		if (null == pathMgr)
		{
			Debug.LogError("CarAI : Path not found !");
		}
		else
		{
			pathObjThis = pathMgr.GetStartObject();
			if (pathObjThis)
			{
				heightAbovePath = transform.position.y - pathObjThis.transform.position.y;
			}
			steerID = (pathMgr.GetCount() > 1) ? 1 : 0;
		}

		EventsManager.Instance.AddListener(this, "AI_EnterPathObj");

		_updateDistToNext();
	}

	void Update()
	{
		if (null == pathMgr || pathMgr.GetCount() == 0)
			return;

		if (!deactivate && TheGame.Instance.RaceIsStarted() && !TheGame.Instance.IsPaused())
		{
			_drive(speed * Time.deltaTime);
		}

		_updateDistToNext();
	}

	void OnDestroy()
	{
		EventsManager.Instance.RemoveListener(this, "AI_EnterPathObj");

		if (carShadow)
		{
			carShadow.Remove();
			carShadow = null;
		}
	}

	// A path object was entered by an AI car's collider: count it if that collider is ours.
	private void AI_EnterPathObj(Component sender)
	{
		PathObj pObj = sender as PathObj;
		if (null == pObj || null == pathMgr)
			return;

		if (!_isOwnCollider(pObj.collidName))
			return;

		_markPathObject(pObj);
		_updateDistToNext();
	}

	private bool _isOwnCollider(string colliderName)
	{
		if (string.IsNullOrEmpty(colliderName))
			return false;

		MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>();
		foreach (MeshCollider col in colliders)
		{
			if (col && col.name == colliderName)
				return true;
		}
		return false;
	}

	private int _pathID(PathObj pObj)
	{
		if (pObj.pathID >= 0)
			return pObj.pathID;
		return pathMgr.GetIndex(pObj.transform);
	}

	// Same counting as GameCar._markPathObject for a car going forward:
	// the next path object (or the one after, when one was missed) adds to pathCount,
	// across the start line too (last path object -> first one).
	private void _markPathObject(PathObj pObj)
	{
		int count = pathMgr.GetCount();
		int thatID = _pathID(pObj);
		if (count == 0 || thatID < 0)
			return;

		if (null == pathObjThis)
		{
			pathObjThis = pObj;
			++pathCount;
		}
		else if (pObj != pathObjThis)
		{
			int ahead = (thatID - _pathID(pathObjThis) + count) % count;
			if (ahead >= 1 && ahead <= 2)
			{
				pathCount += ahead;
				pathObjThis = pObj;
			}
		}
	}

	private void _updateDistToNext()
	{
		if (null == pathMgr || pathMgr.GetCount() == 0)
			return;

		int nextID = 0;
		if (pathObjThis)
		{
			nextID = _pathID(pathObjThis) + 1;
			if (nextID >= pathMgr.GetCount())
				nextID = 0;
		}

		PathObj nextObj = pathMgr.GetObjectByID(nextID);
		if (nextObj)
		{
			distToNext = Vector3.Distance(transform.position, nextObj.transform.position);
		}
	}

	// Move along the path objects in order, 'step' units this frame.
	private void _drive(float step)
	{
		int count = pathMgr.GetCount();
		int guard = count;

		while (step > 0f && guard > 0)
		{
			// the path object's point (moved to the car's lane), at the car's height above the path
			Vector3 target = pathMgr.PickTargetPoint(steerID, (0f == laneOffset), laneOffset);
			target.y += heightAbovePath;

			Vector3 pos = transform.position;
			Vector3 toTarget = target - pos;
			float dist = toTarget.magnitude;

			if (dist > step)
			{
				toTarget.Normalize();
				transform.position = pos + toTarget * step;
				transform.forward = toTarget;
				step = 0f;
			}
			else
			{
				transform.position = target;
				if (dist > 0.0001f)
				{
					toTarget.Normalize();
					transform.forward = toTarget;
				}
				step -= dist;

				++steerID;
				if (steerID >= count)
					steerID = 0;
				--guard;
			}
		}
	}
}
