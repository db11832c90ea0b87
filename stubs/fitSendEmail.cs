// Stand-in for the email service program fitSendEmail.exe, another program that isn't here:
// started with the Windows user's name as its argument, it keeps running until it is stopped.
using System.Threading;

class FitSendEmail
{
    static void Main(string[] args)
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
