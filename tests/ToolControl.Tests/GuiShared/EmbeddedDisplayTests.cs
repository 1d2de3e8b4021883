/*
 * Gives a 4-line, 20-character EmbeddedDisplayManager a callback that keeps each written frame in
 * mShown, and builds an info object around it. Controllers write through the manager, and the
 * tests read back exactly what the screen shows. Every line is padded to 20 characters, and an
 * arrow in the last column marks more content in that direction.
 */
using System.Collections.Concurrent;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.ViewModels;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  A 4 x 20 embedded display: what the controllers holding it write, and where its buttons go
    public class EmbeddedDisplayTests
    {
        private string[] mShown;
        private readonly EmbeddedDisplayManager mDisplay;
        private readonly global::GuiShared.IDisplayManagerBase mInfo;

        public EmbeddedDisplayTests()
        {
            mDisplay = new EmbeddedDisplayManager(4, 20, lines => mShown = lines);
            mInfo = OverlayTests.Info.Create(new BlockingCollection<AbstractOverlayBaseVM>(), mDisplay);
        }

        [Fact]
        public void PagedList_PagesWithTheArrows_AndGivesTheDisplayBackWhenDisposed()
        {
            var message = new EmbeddedDisplayController(mInfo, null, "Lock cycle test requires attached monitor and keyboard");
            // The message wraps at word boundaries to fit 20 characters a line.
            Assert.Equal(new[] { "Lock cycle test     ", "requires attached   ", "monitor and         ", "keyboard            " }, mShown);

            // The list takes over the display: its title, then the selector's lines for the
            // current item, with arrows on that item's lines.
            var list = new EmbeddedDisplayPagedListController<string>(mInfo, "Tools", new[] { "Wrench", "Torque" }, t => new[] { t, "in crib", "" }, null);
            Assert.Equal(new[] { "Tools               ", "Wrench             ▲", "in crib            ▼", "                    " }, mShown);
            Assert.True(mDisplay.ButtonPressed(EmbeddedDisplayButtons.BottomArrow));
            // The bottom arrow is handled and moves to the next item.
            Assert.Equal("Torque             ▲", mShown[1]);

            list.Dispose();
            // Disposing the list brings back the message beneath it; the message does not take OK,
            // so that press returns false.
            Assert.Equal("Lock cycle test     ", mShown[0]);
            Assert.False(mDisplay.ButtonPressed(EmbeddedDisplayButtons.OkButton));
            message.Dispose();
        }

        [Fact]
        public void TextLongerThanTheDisplay_ScrollsByLine_WithItsArrowsAtTheEnds()
        {
            new EmbeddedDisplayController(mInfo, null, "one\ntwo\nthree\nfour\nfive", 1, "Battery");
            // Three text lines fit under the title; ▼ shows there are lines below.
            Assert.Equal(new[] { "Battery             ", "one                 ", "two                 ", "three              ▼" }, mShown);

            mDisplay.ButtonPressed(EmbeddedDisplayButtons.BottomArrow);
            mDisplay.ButtonPressed(EmbeddedDisplayButtons.BottomArrow);
            // Two presses have scrolled one line each.
            Assert.Equal(new[] { "Battery             ", "three              ▲", "four                ", "five                " }, mShown);
            // At the end a press is still handled, but the view does not move.
            Assert.True(mDisplay.ButtonPressed(EmbeddedDisplayButtons.BottomArrow));
            Assert.Equal("five                ", mShown[3]);
        }
    }
}
