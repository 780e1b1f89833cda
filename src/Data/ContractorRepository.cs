// 임시 골격: 해당 이슈에서 채움
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Data
{
    public class ContractorRepository { public ContractorRepository(string dbFileName) { } public List<ContractorModel> GetContractorsByProject(int projectId) => new(); public List<ContractorManagerModel> GetDisciplineManagers(int contractorId) => new(); }
}
