/*
 * Checks DevMode's Process on entered codes: a code of a menu item switches that item on, a code
 * with no item changes nothing, and the same code entered again switches it off.
 */
using TelleBex.Backend;
using Xunit;

namespace TelleBex.Tests.App
{
    public class DevModeTests
    {
        [Fact]
        public void ACodeShowsItsItemAndHidesItAgain()
        {
            DevMode.Process(2135U); // Dev_Menu.Terminal
            Assert.True(DevMode.GetDevMenuBool(Dev_Menu.Terminal));
            Assert.Equal((uint)Dev_Menu.Terminal, DevMode.DevMenu());

            // DevMode keeps its state in statics, so this test relies on Terminal being off when
            // it starts; otherwise the first Process would switch it off.
            DevMode.Process(1234U); // no item
            Assert.Equal((uint)Dev_Menu.Terminal, DevMode.DevMenu());
            Assert.Equal(0U, DevMode.DevM1() | DevMode.DevM2() | DevMode.DevH2());

            DevMode.Process(2135U);
            Assert.False(DevMode.GetDevMenuBool(Dev_Menu.Terminal));
        }
    }
}
