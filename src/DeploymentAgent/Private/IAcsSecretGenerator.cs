/*
 * Internal contract for obtaining a random string.
 */
using System;
namespace CA.Core.DeploymentAgent.Private{
    internal interface IAcsSecretGenerator{
        String GetRandomString();
    }
}
