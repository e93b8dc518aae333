// The stand-in game that loads the plugin: dotnet run --project stubs/GameHost -- <ZeroHunter.dll>
public static class Program
{
    public static int Main(string[] args) => 0;
}
