/*
 * Holds text meshes for a level, a name, three lap times and a total time; nothing here sets them.
 */
using UnityEngine;

public class ScoreBanner : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public TextMesh textLevel;

	public TextMesh textName;

	public TextMesh textTimeLap1;

	public TextMesh textTimeLap2;

	public TextMesh textTimeLap3;

	public TextMesh textTimeTotal;
}
