namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// TCP port enum
    /// </summary>
    public enum TcpPort
    {                
        /// <summary>
        /// port 7
        /// </summary>
        Echo = 7,
        /// <summary>
        /// port 20
        /// </summary>
        FtpData = 20,
        /// <summary>
        /// port 21
        /// </summary>
        FtpControl = 21,
        /// <summary>
        /// port 22
        /// </summary>
        Ssh = 22,
        /// <summary>
        /// port 23
        /// </summary>
        Telnet = 23,
        /// <summary>
        /// port 25
        /// </summary>
        Smtp = 25,                
        /// <summary>
        /// port 53        
        /// </summary>
        Dns = 53,
        /// <summary>
        /// port 57
        /// </summary>
        MailTransfer = 57,        
        /// <summary>
        /// Port 80
        /// </summary>        
        Http = 80,
        /// <summary>
        /// port 109
        /// </summary>
        Pop2 = 109,
        /// <summary>
        /// port 110
        /// </summary>
        Pop3 = 110,
        /// <summary>
        /// port 115
        /// </summary>
        Sftp = 115,        
        /// <summary>
        /// port 135
        /// </summary>
        Epm = 135,
        /// <summary>
        /// port 137
        /// </summary>
        NetBIOSNetBIOSNameService = 137,
        /// <summary>
        /// port 138
        /// </summary>
        NetBIOSNetBIOSDatagramService = 138,
        /// <summary>
        /// port 139
        /// </summary>
        NetBIOSNetBIOSSessionService = 139,
        /// <summary>
        /// port 143
        /// </summary>
        Imap = 143,
        /// <summary>
        /// port 162
        /// </summary>
        SnmpTrap = 162,
        /// <summary>
        /// port 220
        /// </summary>
        Imap3 = 220,
        /// <summary>
        /// port 389
        /// </summary>
        Ldap = 389,
        /// <summary>
        /// port 443
        /// </summary>
        Https = 443,
        /// <summary>
        /// port 445
        /// </summary>
        SmbFileSharing = 445,
        /// <summary>
        /// port 513
        /// </summary>
        Rlogin = 513,
        /// <summary>
        /// port 514
        /// </summary>
        Rsh = 514,
        /// <summary>
        /// port 530
        /// </summary>
        Rpc = 530,
        /// <summary>
        /// port 989       
        /// </summary>
        FtpsData = 989,
        /// <summary>
        /// port 990       
        /// </summary>
        FtpsControl = 990,
        /// <summary>
        /// port 1433
        /// </summary>        
        SqlServer = 1433,
        /// <summary>
        /// 1521
        /// </summary>
        OracleDatabase = 1521,
        /// <summary>
        /// port 3389
        /// </summary>
        Rdp = 3389,
        /// <summary>
        /// port 5000
        /// </summary>
        SAPAse = 5000,
        /// <summary>
        /// port 5985
        /// </summary>
        WinRMDefaultHttp = 5985,
        /// <summary>
        /// port 5986
        /// </summary>
        WinRMDefaultHttps = 5986,
    }
}
