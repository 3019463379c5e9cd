/*
 * Declares a COM interop enum with two members: akHomologacao is 2 and akProducao is 1.
 */
using System;
using System.Runtime.InteropServices;

namespace NFeX
{
    [Guid("1CDDC866-4DEB-420C-8020-2A612574C6B3"), TypeIdentifier("d7c99cd2-f300-4ef5-a416-0302b9dd1f0c", "NFeX.Ambiente")]
    public enum Ambiente
    {
        akHomologacao = 0x00000002,
        akProducao = 0x00000001,
    }
}
