/*
 * Walks Core's level stack through pushes, a pop, a pop back to a named level and pops past the
 * bottom, checking after each frame which level is loaded and which levels remain below it.
 */
using UnityEngine;
using Xunit;

namespace Tests.App
{
    [Collection("App")]
    public class NavigationTests
    {
        [Fact]
        public void PushAndPopKeepTheLevelStackAndLoadTheLevelOnTop()
        {
            // A name that is not on the stack becomes the whole stack.
            Core.PopLevel("Top");
            World.Frame();
            // World.Loaded is static and still holds the scenes of earlier tests in the
            // collection, so only the loads recorded after start are compared at the end.
            int start = World.Loaded.Count;

            Core.PushLevel("Groups");
            World.Frame();
            Core.PushLevel("Messages");
            World.Frame();
            Assert.True(Core.HasParentLevel("Groups"));
            Assert.Equal("Messages", Application.loadedLevelName);

            Core.PopLevel();
            World.Frame();
            Assert.Equal("Groups", Application.loadedLevelName);
            Assert.False(Core.HasParentLevel("Messages"));

            Core.PushLevel("GroupSettings");
            World.Frame();
            Core.PushLevel("GroupMembers");
            World.Frame();
            // Back to a named level: the levels above it go.
            Core.PopLevel("Groups");
            World.Frame();
            Assert.False(Core.HasParentLevel("GroupSettings"));
            Assert.True(Core.HasParentLevel("Top"));

            Core.PopLevel();
            // Both pops run before one frame, and the record gains a single Top for them.
            Core.PopLevel();
            World.Frame();
            // An empty stack loads Top.
            Assert.False(Core.HasParentLevel("Top"));
            Assert.Equal(new[] { "Groups", "Messages", "Groups", "GroupSettings", "GroupMembers", "Groups", "Top" }, World.Loaded.GetRange(start, World.Loaded.Count - start));
        }
    }
}
