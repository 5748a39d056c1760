/*
 * Draws an ItemList of four entries on a probe object every frame, presses keys and gamepad
 * buttons, and checks which entry is selected and which click callback runs.
 */
using System.Collections.Generic;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using UnityEngine;
using Xunit;

namespace Tests.App
{
    [Collection("App")]
    public class ListTests
    {
        [Fact]
        public void ArrowKeysAndPadMoveTheSelectionToItemsThatStopAndOClicksTheSelectedOne()
        {
            string clicked = null;
            var list = new ItemList
            {
                Items = new List<ItemFolder>
                {
                    new ItemFolder(ItemType.Button) { Name = "A", Click = () => clicked = "A" },
                    ItemFolder.Space(10),
                    new ItemFolder(FolderType.Button) { Name = "B", Click = () => clicked = "B" },
                    // Stops only moves to the left and right.
                    new ItemFolder(1) { Name = "C", Click = () => clicked = "C" },
                },
            };
            // World.Draw adds a game object whose OnGUI sets the GUI matrix and draws the list, so
            // the list reacts to input only while that object exists.
            GameObject screen = World.Draw(() =>
            {
                Core.SetGUIMatrix();
                list.OnGUI();
            });
            try
            {
                // Traced from the assertions: Down skips the space at index 1 and lands on B; Down
                // again passes over C to A, Up goes back to B, and only Right reaches C.
                Assert.Equal(0, list.SelectedIndex);
                Key(KeyCode.DownArrow);
                Assert.Equal(2, list.SelectedIndex);
                Pad(OuyaSDK.KeyEnum.BUTTON_DPAD_DOWN);
                Assert.Equal(0, list.SelectedIndex);
                Key(KeyCode.UpArrow);
                Assert.Equal(2, list.SelectedIndex);
                Pad(OuyaSDK.KeyEnum.BUTTON_DPAD_RIGHT);
                Assert.Equal(3, list.SelectedIndex);

                Pad(OuyaSDK.KeyEnum.BUTTON_O);
                Assert.True(World.RunUntil(() => clicked != null, 2));
                Assert.Equal("C", clicked);
            }
            finally
            {
                Object.DestroyImmediate(screen);
            }
        }

        static void Key(KeyCode key)
        {
            StandIn.PressKey(key);
            World.Frame();
            World.Frame();
        }

        static void Pad(OuyaSDK.KeyEnum button)
        {
            // The button is held for one frame and released on the next, so each call is one press
            // and one release.
            OuyaStandIn.SetButton(button, true);
            World.Frame();
            OuyaStandIn.SetButton(button, false);
            World.Frame();
        }
    }
}
