using POS.Business;
using RMS.Security;
using Xunit;

namespace EndToEnd
{
    [Collection("Terminals")]
    public class TableTests
    {
        readonly Terminals _Terminals;

        public TableTests(Terminals terminals) => _Terminals = terminals;

        [Fact]
        public void A_table_locked_by_one_client_is_refused_to_another_and_freed_by_its_unlock()
        {
            Assert.Equal(LoginResult.Succeeded, Staff.Get(1).Login("1111"));
            Assert.Equal(LoginResult.Succeeded, _Terminals.Second.StaffLogin(2, "2222"));
            var table = Table.Get(1);

            Assert.True(table.Lock());
            Assert.False(_Terminals.Second.Lock(1));

            Assert.True(table.Unlock());
            Assert.True(_Terminals.Second.Lock(1));
            Assert.True(_Terminals.Second.Unlock(1));
        }
    }
}
