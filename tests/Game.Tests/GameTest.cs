using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh engine stand-in, in its own PERSISTENT_DATA_PATH folder, with the log kept.
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath;
	protected readonly List<string> Logs = new List<string>();

	protected GameTest()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "dnd-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
		Engine.Reset();
		Engine.deltaTime = 1.0f / 30.0f;
		Engine.LogHandler = line => Logs.Add(line);
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(DataPath, true);
	}

	protected string DataFile(string name)
	{
		return Path.Combine(DataPath, name);
	}

	protected void AssertNoException()
	{
		Assert.DoesNotContain(Logs, line => line.Contains("Exception"));
	}
}
