/*
 * GetNewSize with onlyShrink scales 400x200 to height 100 (200x100) and leaves a smaller 40x50
 * unchanged.
 */
using System.Drawing;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void OnlyShrinkScalesDownToTheGivenHeightButNeverUp()
        {
            Assert.Equal(new Size(200, 100), Utilities.GetNewSize(0, 0, 100, 400, 200, onlyShrink: true));
            Assert.Equal(new Size(40, 50), Utilities.GetNewSize(0, 0, 100, 40, 50, onlyShrink: true));
        }
    }
}
