/// <summary>
/// Runs one ADPCMEncoder encoding from exactly four arguments, disposes the encoder and returns 0;
/// any other argument count prints usage and returns 1.
/// </summary>
public static class Program {
    public static int Main(string[] args) {
        if (args.Length != 4) {
            System.Console.Error.WriteLine("usage: ADPCMEncoder source.wav data header platform");
            return 1;
        }
        using (ADPCMEncoder encoder = new ADPCMEncoder(args[0], args[1], args[2], args[3])) {
            encoder.Encode();
        }
        return 0;
    }
}
