/// <summary>
/// The start: builds and loads the game's scenes on the engine stand-in and plays the game from
/// commands read from standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();
        System.Console.WriteLine(Host.Status());
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            string status = Host.Execute(line);
            if (status == null)
            {
                break;
            }
            System.Console.WriteLine(status);
        }
    }
}
