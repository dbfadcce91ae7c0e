// Stand-in for CRLib80, the maker's companion library: the error kinds and the library object
// that CRAudit77 declares.
namespace CRLib80 {
    public enum crEnumTipoErro {
        crETGlobal,
        crETSql,
        crETCRAUDIT
    }

    public class CRBiblioteca {
    }
}
