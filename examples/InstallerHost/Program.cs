// Installer host example (placeholder until written).
static class Program { static void Main() { } }
