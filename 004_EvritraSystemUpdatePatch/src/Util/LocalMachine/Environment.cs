/*
 * Declares two flag enums for operating system editions and processor architectures. Each member
 * is a distinct single bit, so a set of editions or architectures fits in one value by OR-ing
 * them. For example, WinXPHome | Win7Ultimate gives 0x10002, and testing with & against a single
 * member tells whether that member is in the set.
 */
using System;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Evritra.SystemUpdatePatch.Util.LocalMachine
{
    [FlagsAttribute]
    enum OS_Edition
    {
        WinXPStarter = 0x01,
        WinXPHome = 0x02,
        WinXPProfessional = 0x04,
        WinXPTabletPC = 0x08,
        WinXPMediaCenter = 0x10,
        WinVistaStarter = 0x20,
        WinVistaHomeBasic = 0x40,
        WinVistaHomePremium = 0x80,
        WinVistaBusiness = 0x100,
        WinVistaEnterprise = 0x200,
        WinVistaUltimate = 0x400,
        Win7Starter = 0x0800,
        Win7HomeBasic = 0x1000,
        Win7HomePremium = 0x2000,
        Win7Professional = 0x4000,
        Win7Enterprise = 0x8000,
        Win7Ultimate = 0x10000,
        Win8 = 0x20000,
        Win81 = 0x40000,
        Win82 = 0x80000,
        Win9 = 0x100000,
    }

    [FlagsAttribute]
    enum CPUArchitecture
    {
        X86 = 0x01,
        X64 = 0x02,
        IA64 = 0x04
    }       
}
