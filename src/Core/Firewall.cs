using NetFwTypeLib;
using PelraLix.MVVM.ViewModel;
using System;

namespace PelraLix.Core
{
    /// <summary>
    /// The kill switch: a Windows Firewall rule that blocks outbound traffic on the physical
    /// interfaces, so that only the VPN tunnel passes.
    /// </summary>
    public class Firewall
    {
        public bool IsFirewallEnabled { get; private set; }

        private static INetFwPolicy2 Policy => (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

        public void Enable()
        {
            var rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = GlobalViewModel.ApplicationName;
            rule.Description = $"{GlobalViewModel.ApplicationName} kill switch";
            rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
            rule.InterfaceTypes = "Lan,Wireless";
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            rule.Enabled = true;

            Policy.Rules.Add(rule);
            IsFirewallEnabled = true;
        }

        public void Disable()
        {
            Policy.Rules.Remove(GlobalViewModel.ApplicationName);
            IsFirewallEnabled = false;
        }
    }
}
