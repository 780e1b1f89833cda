/*
 * Builds the schema from checklist.sql and checks the seeded defaults: project list order and
 * filtering, three supervision type lookups, and document numbering switched on in the default
 * setup.
 */
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.Tests;

public class StartupTests
{
    [Fact]
    public void Schema_builds_and_project_list_is_newest_first_without_deleted()
    {
        TestDb.Fresh();
        var repo = new ProjectRepository("checklist.db");
        int first = repo.SaveProject(new ProjectModel { ProjectName = "Alpha", SupervisionTypeId = 1 });
        int second = repo.SaveProject(new ProjectModel { ProjectName = "Beta", SupervisionTypeId = 2 });
        repo.SaveProject(new ProjectModel { ProjectName = "Gone", IsDeleted = 1 });

        var list = repo.LoadProjectList();

        // The project saved later comes first, and the IsDeleted project is left out.
        Assert.Equal(new[] { second, first }, list.Select(p => p.ProjectId));
        Assert.All(list, p => Assert.Equal("진행", p.Status));
        Assert.Equal(3, repo.LoadSupervisionTypeLookups().Count);
        // 새 DB 의 기본 설정: 문서번호 사용 (TradeEntryViewModel 확인이 000 대신 001, 002 ... 를 매김)
        Assert.Equal(1, new SetupRepository("checklist.db").LoadSetup()?.UseDocumentNumber);
    }
}
