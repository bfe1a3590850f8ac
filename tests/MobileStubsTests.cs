/*
 * Checks that the mobile stub types keep their constants readable, while both constructors tried
 * here throw NotSupportedException instead of building an instance.
 */
using System;
using com.torrimex.mobilestubs;
using Xunit;

namespace Tests
{
    public class MobileStubsTests
    {
        [Fact]
        public void ConstructorsThrowAndConstantsStayUsable()
        {
            Assert.Equal(2, MgSplitContainer.SPLITTER_STYLE_HORIZONTAL);
            Assert.Equal(0, MgSplitContainer.SPLITTER_WIDTH);
            Assert.Throws<NotSupportedException>(() => new MgSplitContainer());
            Assert.Throws<NotSupportedException>(() => new MgRadioPanel());
        }
    }
}
