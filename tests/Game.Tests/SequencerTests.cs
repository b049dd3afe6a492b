/*
 * Checks two engine helpers: FunctionSequencer, whose steps run one after another over frames
 * driven by EngineHost, and EventMgr, which calls only the listeners registered for the dispatched
 * name.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SequencerTests
{
	[Fact]
	public void FunctionSequencerRunsEachStepOnceOnTheEnginesFramesWhenNotRepeating()
	{
		EngineHost.Reset();
		List<string> calls = new List<string>();
		FunctionSequencer sequencer = new GameObject("sequencer").AddComponent<FunctionSequencer>();
		sequencer.init(false, false, 0.1f);
		sequencer.addFunction(() => calls.Add("first"));
		sequencer.addFunction(() => calls.Add("second"));

		sequencer.Go();
		// Go runs the first step at once, before any frame passes.
		Assert.Equal(new[] { "first" }, calls);
		EngineHost.RunFrames(30);
		Assert.Equal(new[] { "first", "second" }, calls);
		EngineHost.RunFrames(30);
		// With repeating off, further frames add no more calls.
		Assert.Equal(2, calls.Count);
	}

	[Fact]
	public void EventMgrCallsTheListenersOfTheDispatchedEventOnly()
	{
		EventMgr events = new EventMgr();
		int built = 0, upgraded = 0;
		object hud = new object(), shop = new object();
		events.AddListener("built", hud, () => built++);
		events.AddListener("upgraded", shop, () => upgraded++);

		events.Dispatch("built");
		events.Dispatch("nobody listens");
		events.RemoveListener("upgraded", shop);
		events.Dispatch("upgraded");

		Assert.Equal(1, built);
		Assert.Equal(0, upgraded);
		// Removing a listener for an owner that never registered for that event throws
		// KeyNotFoundException.
		Assert.Throws<KeyNotFoundException>(() => events.RemoveListener("built", shop));
	}
}
