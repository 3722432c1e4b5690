// Movie server stand-in (placeholder until written).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
