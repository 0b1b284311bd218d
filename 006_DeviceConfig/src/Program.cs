/*
 * Command-line tool that configures a device by running one of several embedded PowerShell scripts
 * with elevation: an emulator elevation test, the internal network adapter setup, an NTP time
 * server client setup, disabling the system disk's write cache, or a disk cleanup. Main reads the
 * first argument and calls a small method for that command. Each method builds its script text and
 * hands a process-starting delegate to LaunchPowerShellProcess, which starts the process and
 * blocks until it exits. MakeLoggingScript wraps every script in transcript start and stop blocks,
 * so its output is appended to a log file under ProgramData. Only the time command takes user
 * input, which is checked, resolved and quote-escaped before it is pasted into the script text,
 * and the shared mSilentMode flag set in Main decides whether the program waits for a key before
 * ending.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using static System.Net.IPAddress;

namespace DeviceConfig
{
    /// <summary>
    /// Holds the script texts as constants and the static methods that choose, wrap and launch
    /// them; every member is static.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Set in Main when "-s" appears anywhere among the arguments; when true, the closing
        /// "Press any key" prompt is skipped so scripted runs do not block on input.
        /// </summary>
        private static bool mSilentMode;

        /// <summary>
        /// Fixed at false, so scripts open in their own shell-executed window and their output is
        /// not read back. If set to true, CreatePowershellScriptStartInfo turns off shell execute
        /// and redirects both streams, and LaunchPowerShellProcess prints them after the process
        /// exits.
        /// </summary>
        private static readonly bool REDIRECT_STD_OUTPUT = false;

        //Script to write script output to log file

        private const string START_LOGGING_SCRIPT = @"
$logPath = $env:ProgramData + '\Tool Control System\SmartDevice\Log\DeviceConfig.log'
Start-Transcript -Path $logPath -append
";

        /// <summary>
        /// Appended after the script by MakeLoggingScript to close the transcript that
        /// START_LOGGING_SCRIPT opens on the log file under ProgramData.
        /// </summary>
        private const string STOP_LOGGING_SCRIPT = @"
Stop-Transcript
";

        //Emulator Test Scripts

        private const string MOCK_EMULATOR_SCRIPT = @"
If (!([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole] 'Administrator'))
{ 
    Write-Output 'Error: This emulator test script was NOT run as an Administrator.'
    Write-Output 'Scripts requiring elevation will NOT succeed.'
}
else 
{
    Write-Output '!! Emulator test script !!'
    Write-Output 'Nothing is happening, but this script was successfully elevated'
}
Write-Output '...'
Write-Output 'This window will close after a short pause'
Start-Sleep 5
exit
";

        //Device Internal Network Configuration Scripts

        private const string DEVICE_INTERNAL_NETWORK_CONFIG_SCRIPT = @"
filter timestamp {\""$(Get-Date -Format G): $_\""}

# Double check required administrator permissions are present
If(!([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole] 'Administrator'))
{ 
    Write-Output  'You did not run this with required Administrator permissions.'
    Start-Sleep 5
    exit
}

function Clear-Interface
{
    param
    (
        $interface
    )

    # Clear out Static ARP
    $ErrorActionPreference = 'Continue'
    Write-Output  'Resetting Interfaces : Removing Static ARPs' | timestamp
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.1' -LinkLayerAddress '00-02-04-08-0a-0b' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.10' -LinkLayerAddress '00-01-02-03-04-0a' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.11' -LinkLayerAddress '00-01-02-03-04-0b' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.12' -LinkLayerAddress '00-01-02-03-04-0c' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.13' -LinkLayerAddress '00-01-02-03-04-0d' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.14' -LinkLayerAddress '00-01-02-03-04-0e' -Confirm:$false
    $interface | Remove-NetNeighbor -IPAddress '172.17.2.15' -LinkLayerAddress '00-01-02-03-04-0f' -Confirm:$false

    # Clear out IP and Gateway Info
    Write-Output 'Resetting Interfaces : IP and Gateway Settings' | timestamp
    $interface | Remove-NetIPAddress -AddressFamily IPv4 -Confirm:$false
    $interface | Remove-NetRoute -AddressFamily IPv4 -Confirm:$false

    # Enable DHCP, Reset DNS, Restart Interface
    Write-Output 'Resetting Interfaces : Enabling DHCP' | timestamp
    $interface | Set-NetIPInterface -Dhcp Enabled
    Write-Output 'Resetting Interfaces : Resetting DNS' | timestamp
    $interface | Set-DnsClientServerAddress -ResetServerAddresses
    Write-Output 'Resetting Interfaces : Restarting Adapter' | timestamp
    $interface | Restart-NetAdapter

    # Pause For Adapter Restart
    Start-Sleep 3

    # Enable Bindings we disable by default and Rename
    Write-Output 'Resetting Interfaces : Enabling disabled bindings' | timestamp
    $interface | Enable-NetAdapterBinding -ComponentID ms_tcpip6
    $interface | Enable-NetAdapterBinding -ComponentID ms_server
    $interface | Enable-NetAdapterBinding -ComponentID ms_msclient
    $interface | Enable-NetAdapterBinding -ComponentID ms_tcpip6
    $interface | Enable-NetAdapterBinding -ComponentID ms_lltdio
    $interface | Enable-NetAdapterBinding -ComponentID ms_rspndr
    $interface | Enable-NetAdapterBinding -ComponentID ms_pacer
    $interface | Enable-NetAdapterBinding -ComponentID ms_lldp

    $randomNum = -join((48..57) + (65..90) + (97..122) | Get-Random -Count 12 | % {[char]$_})
    Write-Output 'Resetting Interfaces : Renaming Adapter'
    $interface | Rename-NetAdapter -NewName $randomNum | timestamp
}


#PRE-RUN CLEANUP#
#Start Logging and Version Info

Write-Output 'Running ToolControl SmartDevice Network Config v1.1' | timestamp
Write-Output 'Script is Running as Administrator' | timestamp

#Verify Motherboard before any changes, if no valid MB is found, EXIT
$board = Get-WmiObject -Class Win32_BaseBoard | Select -ExpandProperty Product

If ($board -like 'MX6211N*')
{
    Write-Output  'Detected MX6211N (Gen4) Hardware' | timestamp
}
Elseif($board -like 'MX3160N*')
{
    Write-Output 'Detected MX3160N (V3B) Hardware' | timestamp
}
ElseIf($board -like 'MX3150N*')
{
    Write-Output 'Detected MX3150N (V3B) Hardware' | timestamp
}
ElseIf($board -eq 'Intense-PC2 (IPC2)')
{
    Write-Output 'Detected Intense-PC2 (V3) Hardware' | timestamp
}
Else
{
    Write-Output \""Motherboard not valid script target. Current Motherboard reported as: $board\"" | timestamp
    Pause
    Exit
}

#Remove any Phantom Interfaces
$ErrorActionPreference = 'SilentlyContinue'
Write-Output  'Removing Missing Interfaces' | timestamp
$Devs = Get-PnpDevice -Class net | ? Status -eq Unknown | Select FriendlyName, InstanceId

foreach ($Dev in $Devs)
{
    Write-Output  \""Removing $($Dev.FriendlyName)\"" | timestamp
    $RemoveKey = \""HKLM:\SYSTEM\CurrentControlSet\Enum\$($Dev.InstanceId)\""
    Get-Item $RemoveKey |
        Select-Object -ExpandProperty Property |
        %{ Remove-ItemProperty -Path $RemoveKey -Name $_ -Verbose }
}

#Define Interface based on IP
Write-Output 'Resetting Interfaces' | timestamp
$ipInterface = Get-NetIPAddress -IPAddress 172.17.2.2 -ErrorAction SilentlyContinue | Get-NetAdapter
$nameInterface = Get-NetAdapter -Name \""ATC Internal Network - DO NOT MODIFY\""

if ($ipInterface)
{
    Clear-Interface($ipInterface)
}
if ($nameInterface)
{
    Clear-Interface($nameInterface)
}
if ((-not $ipInterface) -and (-not $nameInterface))
{
    $ErrorActionPreference = 'Continue'
    Write-Output  'Existing Adapter Not Found'
}

#SET INTERNAL NETWORK SETTINGS#

$board = Get-WmiObject -Class Win32_BaseBoard | Select -ExpandProperty Product

If ($board -like 'MX6211N*')
{
    $adapter = Get-NetAdapterHardwareInfo | where bus -eq 2
}
Elseif($board -like 'MX3160N*')
{
    $adapter = Get-NetAdapterHardwareInfo | where bus -eq 3
}
ElseIf($board -like 'MX3150N*')
{
    $adapter = Get-NetAdapterHardwareInfo | where bus -eq 3
}
ElseIf($board -eq 'Intense-PC2 (IPC2)')
{
    $adapter = Get-NetAdapter | where InterfaceDescription -eq 'Intel(R) Ethernet Connection I218-LM'
}
Else
{
    #Should have already checked for this case and exited above, leave this as fail safe
    Write-Output \""Motherboard not valid script target. Current Motherboard reported as: $board\"" | timestamp
    Pause
    Exit
}

# Disables IPV6 and DHCP on the Adapter
Write-Output 'Disabling IPV6 and DHCP on the Adapter' | timestamp

Write-Output  'Disabling TCP/IP Bindings and DHCP on the Adapter' | timestamp
$adapter | Disable-NetAdapterBinding -ComponentID ms_server
$adapter | Disable-NetAdapterBinding -ComponentID ms_msclient
$adapter | Disable-NetAdapterBinding -ComponentID ms_tcpip6
$adapter | Disable-NetAdapterBinding -ComponentID ms_lltdio
$adapter | Disable-NetAdapterBinding -ComponentID ms_rspndr
$adapter | Disable-NetAdapterBinding -ComponentID ms_pacer
$adapter | Disable-NetAdapterBinding -ComponentID ms_lldp
$adapter | Enable-NetAdapterBinding -ComponentID ms_tcpip   #make sure required protocol is enabled
$adapter | Set-NetIPInterface -Dhcp Disabled


#Pause for DHCP Disable or Script will error out
Start-Sleep 5

# Sets the IP info on the Adapter
Write-Output 'Setting Static IP' | timestamp
$adapter | New-NetIPAddress –IPAddress '172.17.2.2' –PrefixLength 24 -addressfamily ipv4

# Adds Static ARP to the Adapter
Write-Output 'Setting Static ARPs' | timestamp 
#Static ARP for legacy lockboard no longer added to simplify code between hardware versions.  Need to preserve removal in above section.
#$adapter | New-NetNeighbor -IPAddress '172.17.2.1'  -LinkLayerAddress '00-02-04-08-0a-0b' NO LONGER USED

$adapter | New-NetNeighbor -IPAddress '172.17.2.10' -LinkLayerAddress '00-01-02-03-04-0a'
$adapter | New-NetNeighbor -IPAddress '172.17.2.11' -LinkLayerAddress '00-01-02-03-04-0b'
$adapter | New-NetNeighbor -IPAddress '172.17.2.12' -LinkLayerAddress '00-01-02-03-04-0c'
$adapter | New-NetNeighbor -IPAddress '172.17.2.13' -LinkLayerAddress '00-01-02-03-04-0d'
$adapter | New-NetNeighbor -IPAddress '172.17.2.14' -LinkLayerAddress '00-01-02-03-04-0e'
$adapter | New-NetNeighbor -IPAddress '172.17.2.15' -LinkLayerAddress '00-01-02-03-04-0f'

# Renames the Adapter
Write-Output 'Renaming Adapter' | timestamp
$adapter | Rename-NetAdapter -NewName 'ATC Internal Network - DO NOT MODIFY'

# Deactivate the Nagle Algorithm on interfaces. Define via the IP filter in the variable $strTargetNICAddress at top
Write-Output 'Disabling Nagle Algorithm' | timestamp
$strTargetNICAddress = '172.17.2.2' 

Function Exists-RegistryValue($pspath, $propertyname)
{ 
    $exists = Get-ItemProperty -Path \""$pspath\"" -Name \""$propertyname\"" -ea SilentlyContinue
    If(($exists -ne $null) -and ($exists.Length -ne 0))
    {
        Return $true
    }
    Return $false
}

foreach ($item in Get-Childitem -LiteralPath HKLM:\system\currentcontrolset\services\tcpip\parameters\interfaces) 
{ 
    $key = Get-ItemProperty $item.PSPath

    if (([string]$key.IPAddress -match $strTargetNICAddress) -OR([string]$key.DHCPIPAddress -match $strTargetNICAddress)) 
    {
        Write-Output 'Interface: ' $item.PSPath | timestamp
        # only one is supposed to have a value, so both vars printed quick and dirty 
        Write-Output  'IP: ' $key.IPAddress $key.DHCPIPAddress | timestamp
        if ([Boolean](Exists-RegistryValue $item.PSPath 'TcpAckFrequency'))
        {
            Write-Output  'TcpAckFrequency property found. Property will be enabled for the Interface' | timestamp
            try
            {
                Set-ItemProperty -LiteralPath $item.PSPath -Name TcpAckFrequency -Value 1 -ea 'Stop'
            }
            catch
            {
                Write-Output  'Error encountered. Most likely Permission denied. Comment -ea Stop out in the script to see error details.' | timestamp
            }
        }
        if (-not[Boolean](Exists-RegistryValue $item.PSPath 'TcpAckFrequency'))
        {
            Write-Output 'TcpAckFrequency entry not found. Property will be created and enabled for the Interface' | timestamp
            try
            {
                New-ItemProperty -LiteralPath $item.PSPath -Name TcpAckFrequency -PropertyType DWORD -Value 1 -ea 'Stop'
            }
            catch
            {
                Write-Output 'Error encountered. Most likely Permission denied. Comment -ea Stop out in the script to see error details.' | timestamp
            }
        }
    }
}
Write-Output  'Script Completed Succesfully' | timestamp
Write-Output  'Done.  Please restart!' | timestamp
Start-Sleep 3
";

        //Hard Disk Write Cache Disable Scripts

        private const string DEVICE_HARD_DRIVE_CACHE_DISABLE_SCRIPT = @"
# Disable hard drive disk write caching on internal drive to prevent possible database corruption caused by cache operations

filter timestamp {\""$(Get-Date -Format G): $_\""}

Write-Output 'Launching powershell script to correct hard drive disk cache settings for Tool Control device' | timestamp

# Double check required administrator permissions are present
If(!([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole] 'Administrator'))
{ 
    Write-Output  'You did not run this with required Administrator permissions.'
    Start-Sleep 5
    exit
}

# Get system drive ID regardless of the port number
$Index = (Get-Partition | Where-Object -FilterScript {$_.DriveLetter -eq $env:SystemDrive[0]}).DiskNumber
Write-Output 'Getting System DriveID:' | timestamp
$SystemDriveID = (Get-CimInstance -ClassName CIM_DiskDrive | Where-Object -FilterScript {$_.Index -eq $Index}).PNPDeviceID
Write-Output $SystemDriveID

# Get system drive instance
Write-Output 'Getting System Drive Registry Path:' | timestamp
$PSPath = (Get-ChildItem -Path HKLM:\SYSTEM\CurrentControlSet\Enum\SCSI | Where-Object -FilterScript {$SystemDriveID -match $_.PSChildName}).PSPath
Write-Output $PSPath | timestamp

# Go one level deeper to access needed info
$PSPath = (Get-ChildItem -Path $PSPath | Where-Object -FilterScript {$SystemDriveID -match $_.PSChildName}).PSPath

# Check whether disk write caching is enabled, just for kicks.  We will check the registry values just in case
$IsDeviceCacheEnabled = (Get-StorageAdvancedProperty -PhysicalDisk (Get-PhysicalDisk | Where-Object -FilterScript {$_.DeviceID -eq $Index})).IsDeviceCacheEnabled
#Write-Output 'Write cache enabled current setting (requires restart to refresh value): ' $IsDeviceCacheEnabled

Write-Output 'Checking write cache registry values' | timestamp

if (-not (Test-Path -Path \""$PSPath\Device Parameters\Disk\""))
{
    Write-Output 'Creating Disk registry key' | timestamp
    New-Item -Path \""$PSPath\Device Parameters\Disk\"" -Force
}

Write-Output 'Setting registry values to disable write cache' | timestamp
New-ItemProperty -Path \""$PSPath\Device Parameters\Disk\"" -Name UserWriteCacheSetting -PropertyType DWord -Value 0 -Force
New-ItemProperty -Path \""$PSPath\Device Parameters\Disk\"" -Name CacheIsPowerProtected -PropertyType DWord -Value 0 -Force

Write-Output 'Process complete.  Please restart the machine for changes to take effect' | timestamp

Start-Sleep 5
exit
";

        //Disk clean scripts

        private const string DEVICE_HARD_DRIVE_CLEAN_SCRIPT = @"
#Setup registry and run cleanmgr.exe process to free drive space

filter timestamp {\""$(Get-Date -Format G): $_\""}

Write-Output 'Launching powershell script to free hard drive space for Tool Control device' | timestamp

# Double check required administrator permissions are present
If(!([Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()).IsInRole([Security.Principal.WindowsBuiltInRole] 'Administrator'))
{ 
    Write-Output  'You did not run this with required Administrator permissions.'
    Start-Sleep 5
    exit
}

# Set registry values
$regKeys = @(
    'Active Setup Temp Folders',
    'BranchCache',
    'D3D Shader Cache',
    'Delivery Optimization Files',
    'Diagnostic Data Viewer database files',
    'Downloaded Program Files',
    'DownloadsFolder',
    'Internet Cache Files',
    'Old ChkDsk Files',
    'Recycle Bin',
    'RetailDemo Offline Content',
    'Service Pack Cleanup',
    'Setup Log Files',
    'System error memory dump files',
    'System error minidump files',
    'Temporary Files',
     'Update Cleanup',
    'User file versions',
    'Windows Defender',
    'Windows Error Reporting Files'
)

# Special effort is required to address 64 bit registry keys when running from 32 bit process. Handle this once with $base64key and then modify from there.
$base64Key = [Microsoft.Win32.RegistryKey]::OpenBaseKey([Microsoft.Win32.RegistryHive]::LocalMachine, [Microsoft.Win32.RegistryView]::Registry64)
$volumeCacheKey = $base64Key.OpenSubKey('SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\VolumeCaches', $true)

Write-Output \""$volumeCacheKey\"" | timestamp

foreach ($regKey in $regKeys) {
    Write-Output \""Setting registry value for $($regkey)\"" | timestamp
    $targetKey = $volumeCacheKey.OpenSubKey($regKey, $true)
    $targetKey.SetValue('StateFlags0001', 2)
}

# Start Disk Clean w/ pre-defined selection.
Write-Output 'Starting clean process. This may take a long time to complete.' | timestamp

# Special path required to target 64-bit exe from our 32-bit process
Start-Process C:\Windows\sysnative\cleanmgr.exe -ArgumentList ('/SAGERUN:1', '/d C:') -Wait -Verb RunAs

Write-Output '***** Clean process complete. *****' | timestamp

Start-Sleep 5
exit
";

        //Opening of the program, passes args to further methods.

        static void Main(string[] args)
        {
            Console.WriteLine();

            //check if headless mode is required for scripted process, avoid the final keypress prompt
            mSilentMode = args.Contains("-s");

            //if no args
            if (args.Length == 0)
            {
                // With no arguments only this usage text is printed and no script runs; because
                // mSilentMode is then false, the key prompt at the end still follows.
                Console.WriteLine("Program Options: (add -s to suppress user input to end process");
                Console.WriteLine();
                Console.WriteLine("  -test                 Run emulator test script to check for proper elevation");
                Console.WriteLine("  -network              Run smart device internal network configuration");
                Console.WriteLine("  -time 'SERVER-NAME'   Configure device to use SERVER-NAME as a time server");
                Console.WriteLine("  -disk                 Attempt to disable hard disk write cache");
                Console.WriteLine("  -clean                Run disk cleanup to free disk space (can take a very long time)");
                Console.WriteLine();
            }
            //Safety trigger
            else if (args.Length > 5)
            {
                // More than five arguments are refused before any dispatch, e.g. six tokens print
                // "(6 > max length 5)" and nothing runs.
                Console.WriteLine($"Input arguments list too long ({args.Length} > max length 5)");
            }
            else
            {
                //Check each configuration setting entry is valid and perform based on preset array conditions
                Console.WriteLine("Configuration arguments " + string.Join(";", args));

                // Only args[0] selects the command; apart from the server name after -time, later
                // tokens are not read here, and extra ones such as -s are simply ignored.
                switch (args[0])
                {
                    case "-test":
                        MockConfig();
                        break;
                    case "-network":
                        InternalNetworkConfig();
                        break;
                    case "-time":
                        // -time needs its server name in args[1]; without it the message is
                        // printed and the switch is left with no script launched. Example:
                        // {"-time", "timehost", "-s"} calls TimeServerClientConfig("timehost") and
                        // skips the final prompt.
                        if (args.Length < 2)
                        {
                            Console.WriteLine("Expected server name argument not provided");
                            break;
                        }
                        TimeServerClientConfig(args[1]);
                        break;
                    case "-disk":
                        DiskWriteCacheDisable();
                        break;
                    case "-clean":
                        DiskClean();
                        break;
                    // Any unknown first token ends here with nothing launched; because -s is just
                    // another token, "-s -network" reports "-s command not recognized".
                    default:
                        Console.WriteLine($"{args[0]} command not recognized");
                        break;
                }
            }

            // Runs after every path, including usage text, errors and finished scripts; since
            // LaunchPowerShellProcess blocks until the script exits, the prompt appears only after
            // the script window has closed.
            if (!mSilentMode)
            {
                Console.WriteLine("Press any key to continue");
                Console.ReadKey();
            }
        }

        //Test Harness
        private static void MockConfig()
        {
            // The test script only reports whether it is running as Administrator, then waits five
            // seconds and exits, so it checks that the runas launch actually elevates without
            // changing the machine.
            Console.WriteLine("Dummy test run for emulator");
            LaunchPowerShellScript(MOCK_EMULATOR_SCRIPT);
        }

        //Internal Network Configuration
        private static void InternalNetworkConfig()
        {
            // The network script first confirms it is elevated and that the baseboard product is
            // one of four supported models, exiting otherwise. It deletes the registry properties
            // of network devices whose status is Unknown, then finds any existing internal adapter
            // by its fixed static address or by its fixed name and resets it: static neighbor
            // entries, IPv4 addresses and routes are removed, DHCP and DNS are restored, the
            // adapter is restarted, bindings are re-enabled, and it gets a random twelve-character
            // name so the fixed name is free again.
            Console.WriteLine("Launching Device Internal Network Config");
            // The script then picks the adapter for the detected board by bus number or interface
            // description, disables optional bindings and DHCP, and pauses five seconds before
            // setting a static /24 address, as its own comment says the script errors out
            // otherwise. It adds static neighbor entries, renames the adapter to the fixed name,
            // and sets TcpAckFrequency to 1 on each interface registry key whose IP value matches
            // that address, creating the value if absent.
            LaunchPowerShellScript(DEVICE_INTERNAL_NETWORK_CONFIG_SCRIPT);
        }

        /// <summary>
        /// Prepares text to sit inside a single-quoted PowerShell string, where a doubled quote
        /// stands for one literal quote. PowerShell treats the typographic marks ‘ ’ ‚ ‛ as single
        /// quotes too, so each of them is doubled as well.
        /// </summary>
        private static string SanitizeUserInputForPowershellVerbatimString(string userInput)
        {
            // Example: a'b becomes a''b, and a‘b becomes a‘‘b; all other characters pass through
            // unchanged.
            return userInput
                .Replace("'", "''")
                .Replace("‘", "‘‘")
                .Replace("’", "’’")
                .Replace("‚", "‚‚")
                .Replace("‛", "‛‛");
        }

        //Time Server Config
        private static void TimeServerClientConfig(string serverName)
        {
            // first check for bogus data
            if (!Uri.IsWellFormedUriString(serverName, UriKind.RelativeOrAbsolute))
            {
                // Rejects text that System.Uri does not accept as a well-formed relative or
                // absolute URI string, before any DNS lookup or script building happens.
                Console.WriteLine("Invalid server name provided");
                return;
            }
            // Refuses names that resolve to a loopback address or to one of this machine's own
            // addresses. A failed lookup counts as not local, so a name that does not resolve
            // still goes on to configuration.
            if (IsLocalIpAddress(serverName))
            {
                Console.WriteLine($"Server name {serverName} is a loopback address and not valid for use as a time server");
                return;
            }
            //then prep for injecting into a powershell script
            string sanitizedServerName = SanitizeUserInputForPowershellVerbatimString(serverName);
            // The escaped name is spliced into the script text twice, once as the DateTime server
            // entry and once as the first NtpServer item, both times inside single quotes.
            string script = GetTimeServerClientConfigScriptUnsafe(sanitizedServerName);
            Console.WriteLine("Launching Time Server Client Config");
            // Same launch as LaunchPowerShellScript: the delegate builds the elevated, logged
            // start info for the finished script and starts it, and LaunchPowerShellProcess then
            // waits for it to exit.
            LaunchPowerShellProcess(() => {
                Process proc = new Process { StartInfo = CreatePowershellScriptStartInfo(script) };
                proc.Start();
                return proc;
                });
        }

        /// <summary>
        /// Returns true when any address the host resolves to is a loopback address or equals an
        /// address of this machine's own host name. Example: "localhost" resolves to a loopback
        /// address and returns true at the first check. Any exception, such as a name that does not
        /// resolve, is caught and reported, and the method returns false.
        /// </summary>
        private static bool IsLocalIpAddress(string host)
        {
            try { // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        // Compared by value with IPAddress.Equals; the first match ends both
                        // loops.
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }
            }
            catch
            {
                Console.WriteLine("Failed to check if provided server is local, assuming not");
            }
            // Reached both when no address matched and after a caught failure.
            return false;
        }

        //Primary launching methods to create dynamic startinfo - pushes result to config status printout

        private static void LaunchPowerShellScript(string script)
        {
            // Wraps start-up in a delegate so that Process.Start runs inside
            // LaunchPowerShellProcess's try block, where a start failure is reported instead of
            // ending the program.
            LaunchPowerShellProcess(() =>
            {
                Process proc = new Process { StartInfo = CreatePowershellScriptStartInfo(script) };
                proc.Start();
                return proc;
            });
        }

        /// <summary>
        /// Only Win32Exception is caught; any other exception from the delegate propagates to Main.
        /// After a successful start it blocks until the script exits, so Main's closing prompt and
        /// the end of the program always come after the script has finished.
        /// </summary>
        private static void LaunchPowerShellProcess(Func<Process> startProcessFunc)
        {
            // If the user declines the elevation prompt, Start throws inside the delegate and the
            // failure is reported here.
            Process proc;
            try
            {
                proc = startProcessFunc.Invoke();
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Console.WriteLine($"Failed to start PowerShell process: {e.Message}");
                return;
            }
            proc.WaitForExit();

            // Only reachable when redirection is switched on; both streams are read to the end
            // after exit and printed, standard output first.
            if (REDIRECT_STD_OUTPUT) {
                Console.WriteLine(proc.StandardOutput.ReadToEnd());
                Console.WriteLine(proc.StandardError.ReadToEnd());
            }
        }

        /// <summary>
        /// Builds start info for PowerShell.exe with the runas verb, which asks for elevation;
        /// verbs take effect only through shell execute, which is why UseShellExecute is the
        /// inverse of the redirect switch. -NoProfile keeps user profile scripts out of the run.
        /// </summary>
        private static ProcessStartInfo CreatePowershellScriptStartInfo(string powerShellScript)
        {
            // The whole logged script is passed inline inside a double-quoted -Command argument.
            // That is why the script constants write embedded double quotes as \"" in verbatim
            // text: it yields backslash-quote, so the quote stays part of the command instead of
            // closing the argument.
            return new ProcessStartInfo()
            {
                UseShellExecute = !REDIRECT_STD_OUTPUT,
                Verb = "runas",
                FileName = "PowerShell.exe",
                Arguments = "-NoProfile -Command \"" + MakeLoggingScript(powerShellScript) + "\"",
                WindowStyle = ProcessWindowStyle.Normal,
                RedirectStandardOutput = REDIRECT_STD_OUTPUT,
                RedirectStandardError = REDIRECT_STD_OUTPUT
            };

        }

        /// <summary>
        /// Concatenates in a fixed order (transcript start, script, transcript stop), so whatever
        /// the script writes in between is appended to the log.
        /// </summary>
        private static string MakeLoggingScript(string script)
        {
            return START_LOGGING_SCRIPT + script + STOP_LOGGING_SCRIPT;
        }

        /// <summary>
        /// Returns the time client script with serverName pasted in verbatim between single quotes,
        /// so the caller must escape it with SanitizeUserInputForPowershellVerbatimString first, as
        /// TimeServerClientConfig does.
        /// </summary>
        private static string GetTimeServerClientConfigScriptUnsafe(string serverName) {
            // The script uses the 64-bit registry view and adds the server as entry '0' under
            // DateTime\Servers, making it the default. It replaces only the first comma-separated
            // NtpServer item (e.g. "old1,old2" becomes "server,old2"), sets SpecialPollInterval to
            // 3600 seconds (hourly), allows outbound UDP port 123 in the firewall, and restarts
            // the Windows Time service.
            return @"
# Configure a client to use a Windows NTP time server

# https://www.tenforums.com/tutorials/135455-change-internet-time-server-windows.html
# Since our program is 32 bit you have to point to the 64 bit registry shadow or it will change the 32 bit

# Update the Windows Registry to add the service time server to the list of NTP time servers
$baseKey = [Microsoft.Win32.RegistryKey]::OpenBaseKey([Microsoft.Win32.RegistryHive]::LocalMachine, [Microsoft.Win32.RegistryView]::Registry64)
$key = $baseKey.OpenSubKey('SOFTWARE\Microsoft\Windows\CurrentVersion\DateTime\Servers', $true)
$key.CreateSubKey('0')
$key.SetValue('0', '" + serverName + @"' )

# Update the Windows Registry to Configure the default time provider to the service
$key.SetValue('', '0')

# Update the Windows Registry to Configure the NtpServer value
$key = $baseKey.OpenSubKey('SYSTEM\CurrentControlSet\Services\W32Time\Parameters', $true)
$currentValue = $key.GetValue('NtpServer')
$currentValuePieces = $currentValue -split ','
$currentValuePieces[0] = '"+ serverName + @"'
$newValue=$currentValuePieces -join ','
$key.SetValue('NtpServer', $newValue)

#Change the NTP sync time to once an hour
$key = $baseKey.OpenSubKey('SYSTEM\CurrentControlSet\Services\W32Time\TimeProviders\NTPClient', $true)
$key.SetValue('SpecialPollInterval', 3600)

#Add Firewall Rules to Allow NTP
New-NetFirewallRule -DisplayName Allow_NTP_Outbound -Direction Outbound -LocalPort 123 -Protocol UDP -Action Allow

# stop and restart the process to make the changes take effect
net stop 'Windows Time'
net start 'Windows Time'
Write-Output '...'
Write-Output 'This window will close after a short pause'
Start-Sleep 5
";

        }

        private static void DiskWriteCacheDisable()
        {
            // The script takes the disk number of the partition holding the system drive letter,
            // gets that disk's PnP device ID, and finds its key under the SCSI enumeration in the
            // registry. It creates Device Parameters\Disk if missing and writes
            // UserWriteCacheSetting and CacheIsPowerProtected as 0, which takes effect after the
            // restart the script asks for.
            LaunchPowerShellScript(DEVICE_HARD_DRIVE_CACHE_DISABLE_SCRIPT);
        }

        private static void DiskClean()
        {
            // The script sets StateFlags0001 to 2 on each listed VolumeCaches category through the
            // 64-bit registry view. It then starts cleanmgr.exe through the sysnative path with
            // /SAGERUN:1, which runs the categories flagged under the 0001 suffix, on drive C:,
            // and waits for it to finish, which can take a long time.
            LaunchPowerShellScript(DEVICE_HARD_DRIVE_CLEAN_SCRIPT);
        }
    }
}
