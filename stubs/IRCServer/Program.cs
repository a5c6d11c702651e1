// Stand-in for the IRC server.
public static class Program { public static int Main(string[] args) { return 0; } }
