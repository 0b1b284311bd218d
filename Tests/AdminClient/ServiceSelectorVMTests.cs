using System.Collections.Generic;
using AdminClient;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.AdminClient
{
    /// <summary>
    /// Choosing a service connection at the admin client's start (the view model behind
    /// ServiceSelectorWindow).
    /// </summary>
    public class ServiceSelectorVMTests
    {
        private static AdminServiceConnectionInfo Service(string host, int port) =>
            new AdminServiceConnectionInfo(new ServiceConnectionParameters(host, port, false, null, null));

        [Fact]
        public void NewServiceIsAddedAndSelected_SameHostInOtherCaseAndPortIsRefused()
        {
            var vm = new ServiceSelectorVM(new List<AdminServiceConnectionInfo> { Service("srv1", 59008) });

            vm.NewCommandExecute();
            vm.ComputerName = "SRV1";
            vm.FinishNewCommandExecute();
            Assert.NotNull(vm.ErrorDisplay);
            Assert.True(vm.CreatingNew);
            Assert.Single(vm.ServiceOptions);

            vm.ComputerName = "srv2";
            vm.FinishNewCommandExecute();
            Assert.False(vm.CreatingNew);
            Assert.Equal(2, vm.ServiceOptions.Count);
            Assert.Equal("srv2", vm.SelectedOption.ComputerName);
            Assert.True(vm.IsChanged);
        }

        [Fact]
        public void DeletingTheLastServiceOpensTheNewEntryForm()
        {
            var vm = new ServiceSelectorVM(new List<AdminServiceConnectionInfo> { Service("srv1", 59008) });

            vm.DeleteCommandExecute();

            Assert.Empty(vm.ServiceOptions);
            Assert.True(vm.CreatingNew);
            Assert.True(vm.IsChanged);
        }
    }
}
