using UnityEngine;
using System.Collections.Generic;

// Keeps the opponent cars (CarAI) of the race: they add themselves when the race scene
// loads; the rankings are given out when the player's car is ready.
public class CarAIManager : Singleton<CarAIManager>
{
	private List<CarAI> cars = new List<CarAI>();

	public int Count
	{
		get { return cars.Count; }
	}

	public CarAI GetCar(int index)
	{
		if (index < 0 || index >= cars.Count)
			return null;
		return cars[index];
	}

	// A race's opponent car (CarAI.Awake)
	public void AddCar(CarAI car)
	{
		if (car && !cars.Contains(car))
			cars.Add(car);
	}

	// Before going to a race: forget the cars of the last one
	public void Clear()
	{
		cars.Clear();
	}

	// The player's car is ready (OnCarReady): the race's cars get their start ranks.
	// The cars ahead on the grid rank first (more path objects passed, then nearer to the
	// next one: the rules GameCar ranks by); the player's rank is left out: the last one in
	// single races and challenges, the championship rank in a championship.
	public void PrepareRankings()
	{
		cars.RemoveAll(car => !car);

		List<CarAI> grid = new List<CarAI>();
		foreach (CarAI car in cars)
		{
			int at = grid.Count;
			while (at > 0 && _isAhead(car, grid[at-1]))
				--at;
			grid.Insert(at, car);
		}

		int playerRank = cars.Count + 1;
		if (TheGame.Instance.GetMode() == TheGame.GameMode_Champ)
		{
			int champRank = TheGame.Instance.GetRank();
			if (champRank >= 1 && champRank <= cars.Count + 1)
				playerRank = champRank;
		}

		int rank = 1;
		foreach (CarAI car in grid)
		{
			if (rank == playerRank)
				++rank;
			car.rank = rank;
			++rank;
		}
	}

	// The race is finished or failed: the opponents stop
	public void FinishedRacing()
	{
		foreach (CarAI car in cars)
		{
			if (car)
				car.deactivate = true;
		}
	}

	private bool _isAhead(CarAI car, CarAI other)
	{
		if (car.pathCount != other.pathCount)
			return car.pathCount > other.pathCount;
		return car.distToNext < other.distToNext;
	}
}
