/*
 * Configures and starts the web API: it registers controllers, an open CORS policy, the data
 * services, Swagger with a Bearer scheme and JWT authentication, then builds the app and sets up
 * the request pipeline. Services must be registered before Build. After Build, the order of the
 * middleware calls decides how each request passes through CORS, HTTPS redirection,
 * authentication, authorization and finally the controllers.
 */
using Evaluaciones.Interfaces;
using Evaluaciones.Repositories;
using Evaluaciones.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using System.Text;

var builder = WebApplication.CreateBuilder(args);

// 1. Agregar los servicios de la solución
builder.Services.AddControllers();
builder.Services.AddCors(options =>
{
    options.AddPolicy("Open", a => { a.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod(); });
});

//servises injection
builder.Services.AddScoped<IBaseRepository, BaseRepository>();
// Each service is scoped, so within one request every service that asks for IBaseRepository gets
// the same scoped instance.
builder.Services.AddScoped<IEvaluationService, EvaluationService>();
builder.Services.AddScoped<ISurveyService, SurveyService>();
builder.Services.AddScoped<IReportService, ReportService>();
builder.Services.AddScoped<ICatalogsService, CatalogsService>();

// 2. Configurar Swagger / OpenAPI (según la versión de .NET)
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen(options =>
{
    options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
    {
        In = ParameterLocation.Header,
        Description = "Ingrese el token JWT precedido por 'Bearer '",
        Name = "Authorization",
        Type = SecuritySchemeType.ApiKey,
        Scheme = "Bearer"
    });

    options.AddSecurityRequirement(new OpenApiSecurityRequirement
    {
        {
            new OpenApiSecurityScheme
            {
                Reference = new OpenApiReference
                {
                    Type = ReferenceType.SecurityScheme,
                    Id = "Bearer"
                }
            },
            new string[] {}
        }
    });
});

var jwtKey = builder.Configuration["Jwt:Key"];
// Startup stops here when Jwt:Key is missing or empty, because the symmetric signing key below
// cannot be built without it.
if (string.IsNullOrEmpty(jwtKey))
{
    throw new InvalidOperationException("La clave JWT (Jwt:Key) no está configurada.");
}
builder.Services.AddAuthentication("Bearer")
    .AddJwtBearer("Bearer", options =>
    {
        // Only the signature and the token lifetime are validated. Issuer and audience checks are
        // switched off, so the ValidIssuer and ValidAudience values read from configuration are
        // not enforced.
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = builder.Configuration["Jwt:Issuer"],
            ValidAudience = builder.Configuration["Jwt:Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(
                Encoding.UTF8.GetBytes(jwtKey))
        };
    });

builder.Services.AddAuthorization();

var app = builder.Build();

// 3. Configurar el pipeline HTTP
if (app.Environment.IsDevelopment())
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

app.UseCors("Open");
app.UseHttpsRedirection();

// Habilitar Authentication / Authorization
app.UseAuthentication();
// Must run after UseAuthentication so that authorization sees the identity the JWT handler set on
// the request.
app.UseAuthorization();

// 4. Mapear ruta de los controladores
app.MapControllers();

// Finalmente ejecutar
app.Run();
