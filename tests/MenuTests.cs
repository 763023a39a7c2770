using Xunit;
using static Tests.Play;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void PlayShowsNoRunYetWithoutSave()
        {
            Start();
            var output = Run("wait 2", "show", "click Play", "wait 1", "show");
            Assert.Contains("[sound] Music plays MenuTheme at volume 0.25", output);
            Assert.Contains("button Exit: takes clicks", output);
            Assert.Contains("У вас ещё не было забега!", output);
        }
    }
}
