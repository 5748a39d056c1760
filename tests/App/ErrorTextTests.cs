/*
 * Checks which text the user sees for an error code or an exception. The first test calls
 * Core.GetTextFromErrorCode directly. The theory draws Core.OnDialogGUI on a game object, opens a
 * dialog with Core.ShowOkDialog, and runs frames until some drawn control carries the expected
 * text. The finally block closes the dialog and destroys the drawing object, so the next test
 * starts without either.
 */
using System;
using System.Linq;
using System.Net;
using Cyvanix.Cobitto.Net;
using UnityEngine;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and that matters here because Core
    /// and StandIn hold static state.
    /// </summary>
    [Collection("App")]
    public class ErrorTextTests
    {
        [Fact]
        public void ErrorCodeGetsTheTextOfTheFirstEntryItMatchesWithXAsAnyDigit()
        {
            // "E1.XX.XX.0012" comes twice in ErrorTextResource; the first entry's text is used.
            Assert.Equal("This user does not exist.", Core.GetTextFromErrorCode(new ErrorCode("E1.23.45.0012")));
            Assert.Equal("Invalid Username, Email or Password. Please try again.", Core.GetTextFromErrorCode(new ErrorCode("E1.01.11.0101")));
        }

        public static TheoryData<string, Exception, string> Dialogs()
        {
            // The last row shows that a code in the result wins over an exception passed with it.
            // With no code, the exception's message chooses between the timeout text and the
            // network error text.
            return new TheoryData<string, Exception, string>
            {
                { "E1.01.13.0111", null, "Start with (A-Z) then (A-Z), (0-9) or (_)\r\n(E1.01.13.0111)" },
                // A code kept with an empty text shows the server's own message.
                { "E1.01.11.0103", null, "* Server message\r\n(E1.01.11.0103)" },
                { "E9.99.99.9999", null, TextResource.unknown_error + "\r\n(E9.99.99.9999)" },
                { null, new WebException("The operation has timed out"), TextResource.network_timeout },
                { null, new WebException("Connection refused"), TextResource.network_error },
                { "E1.01.13.0111", new InvalidOperationException("broken"), "Start with (A-Z) then (A-Z), (0-9) or (_)\r\n(E1.01.13.0111)" },
            };
        }

        [Theory]
        [MemberData(nameof(Dialogs))]
        public void ShowOkDialogShowsTheTextForTheErrorCodeOrException(string code, Exception ex, string text)
        {
            GameObject screen = World.Draw(() => Core.OnDialogGUI());
            try
            {
                var result = new Result<bool> { Message = "Server message", Error = code == null ? null : new Error { Code = code } };
                Core.ShowOkDialog(result, ex);
                // If no control shows the text in time, the failure message lists the text of
                // every control that was drawn.
                Assert.True(World.RunUntil(() => StandIn.Drawn.Any(c => c.Text == text), 2), string.Join("\n", StandIn.Drawn.Select(c => c.Text)));
            }
            finally
            {
                Core.CloseDialog();
                UnityEngine.Object.DestroyImmediate(screen);
            }
        }
    }
}
