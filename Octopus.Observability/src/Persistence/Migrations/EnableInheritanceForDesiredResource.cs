using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class EnableInheritanceForDesiredResource : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
