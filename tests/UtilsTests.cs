using System;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UtilsTests
{
	[Serializable]
	class Box { public List<int> Items = new List<int> { 1, 2 }; public Box Inner; }

	[Fact]
	public void PoolHandsOutFreeObjectsFirstThenCreatesAndTakesBackOnlyBusyOnes()
	{
		int made = 0;
		var pool = new ObjectPool<string>(new DefaultCreator<string>(arg => "new" + (++made) + arg), new[] { "a", null, "b" });
		Assert.Equal("a", pool.GetFreeObject());
		Assert.Equal("b", pool.GetFreeObject(s => s == "b", null));
		Assert.Equal("new1", pool.GetFreeObject());
		Assert.True(pool.ReleaseObject("a"));
		Assert.False(pool.ReleaseObject("a"));
		Assert.Equal("new2x", pool.GetFreeObject(s => s == "zzz", "x"));
		Assert.Equal(new[] { "b", "new1", "new2x", "a" }, pool.AllObjects);
		Assert.Null(new ObjectPool<string>().GetFreeObject());
	}

	[Fact]
	public void ObjectCopierMakesADeepCopyAndRefusesUnserialisableTypes()
	{
		var box = new Box { Inner = new Box() };
		var copy = ObjectCopier.Clone(box);
		copy.Inner.Items.Add(3);
		Assert.Equal(new[] { 1, 2 }, box.Inner.Items);
		Assert.Equal(new[] { 1, 2, 3 }, copy.Inner.Items);
		Assert.Throws<ArgumentException>(() => ObjectCopier.Clone(new UtilsTests()));
	}

	// A transaction's retry goes through WaitWithDelay: the request is sent once the waiter's delay is over, and its
	// callback reports the answer (here a refused connection).
	[Fact]
	public void ARequestWaitedWithDelayIsSentAfterTheDelay()
	{
		EngineHost.Reset();
		WaiterWWW waiter = new GameObject("WaiterWWW").AddComponent<WaiterWWW>();
		bool called = false;
		waiter.WaitWithDelay("retry", "http://127.0.0.1:9/", null, (s, e) => called = true);
		EngineHost.RunFrames(120);
		Assert.True(called);
	}
}
