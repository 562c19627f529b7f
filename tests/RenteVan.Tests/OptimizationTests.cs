using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JRpc.Vulfix;
using RenteVan.Mvvm;
using RenteVan.Optimization;
using RenteVan.Optimization.SystemLeak;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// System optimisation (RenteVan.Optimization) and system patches (RenteVan.Optimization.SystemLeak): the models their pages rest on. The
    /// view models themselves are DialogViewModels and do not load here.
    /// </summary>
    public class OptimizationTests
    {
        static LeakVO Leak(uint id, bool check)
        {
            return new LeakVO { nID = id, IsChecked = check, Tag = new SysVul { nID = id, strName = "patch " + id, nPatchSize = 2048000, nWarnLevel = 4 } };
        }

        // Job 6: check all reads the header's tri-state, which ResetCount keeps from the items' checks.
        [Fact]
        public void Leak_HeaderCheckFollowsItems()
        {
            var group = new LeakExt { Items = new ObservableCollection<LeakVO> { Leak(1, true), Leak(2, true), Leak(3, false) } };
            Assert.Null(group.IsAllChecked);
            Assert.Equal(2, group.CheckCount);
            Assert.Equal(3, group.SubCount);

            group.Items[2].IsChecked = true;
            group.ResetCount();
            Assert.True(group.IsAllChecked);

            group.Items.ToList().ForEach(A => A.IsChecked = false);
            group.ResetCount();
            Assert.False(group.IsAllChecked);
        }

        // Job 7: the fix queue works on copies; their Tag comes back as text and is read again as
        // the patch, whose size the download percentage divides by.
        [Fact]
        public void Leak_FixCopyGivesPatchBackFromTag()
        {
            var copy = PublicResource.Copy<List<LeakVO>>(new List<LeakVO> { Leak(4012212, true) });

            var vo = Assert.Single(copy);
            Assert.False(vo.Tag is SysVul);
            var vul = JsonHelper.FromJsonString<SysVul>(vo.Tag.ToString());
            Assert.Equal(4012212u, vul.nID);
            Assert.Equal(2048000u, vul.nPatchSize);
            Assert.True(vo.IsChecked);
        }

        // Jobs 2-3: optimising or ignoring recounts the open items; the count never goes below 0.
        [Fact]
        public void Opt_OpenCountNeverNegative()
        {
            var state = new OptimizationState { QuesCount = 2 };
            state.QuesCount -= 3;
            Assert.Equal(0, state.QuesCount);
        }
    }
}
