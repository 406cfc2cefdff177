/*
 * Holds a flat set of settings values as public get/set properties with no methods. Nothing here
 * checks ranges or links between fields, so any rule comes from the code that fills or reads an
 * instance. Each string starts as string.Empty, each DateTime? starts as null, and numbers and
 * flags start at zero or false. Several values come as numbered series of separate properties
 * rather than arrays, so code that picks one by index must map the number to a property name
 * itself.
 */
using System;

namespace RenviRix.Models.Tablas
{
    public class ParametroModel
    {
        /// <summary>
        /// NrTienda and NrTPV are ints here and in CreditoModel and FacturaModel, so these values
        /// copy across without casts.
        /// </summary>
        public int NrTienda { get; set; }
        public int NrTPV { get; set; }
        public double EMPSALD { get; set; }
        public int EMPNUAR { get; set; }
        public string EMPCLAVES { get; set; } = string.Empty;
        public string EMPIMPR { get; set; } = string.Empty;
        public string EMPLETR { get; set; } = string.Empty;
        /// <summary>
        /// EMPGDFE and EMPGHFE are DateTime? and start as null. Code must test HasValue before
        /// reading Value, which throws InvalidOperationException when empty.
        /// </summary>
        public DateTime? EMPGDFE { get; set; }
        public DateTime? EMPGHFE { get; set; }
        public int EMPNTPR { get; set; }
        public int EMPNTPRO { get; set; }
        public int EMPNTUL { get; set; }
        public int EMPABUL { get; set; }
        public int EMPNALB { get; set; }
        public string EMPSFALB { get; set; } = string.Empty;
        public string EMPGTIP { get; set; } = string.Empty;
        public string EMPSERI { get; set; } = string.Empty;
        public string EMPABSE { get; set; } = string.Empty;
        public string EMPIMPU { get; set; } = string.Empty;
        /// <summary>
        /// EMPIVA1 to EMPIVA6 are six separate doubles. Selecting one by number needs an explicit
        /// switch or reflection, since there is no indexer, and a number outside 1 to 6 has no
        /// matching property.
        /// </summary>
        public double EMPIVA1 { get; set; }
        public double EMPIVA2 { get; set; }
        public double EMPIVA3 { get; set; }
        public double EMPIVA4 { get; set; }
        public double EMPIVA5 { get; set; }
        public double EMPIVA6 { get; set; }
        public string EMPDIVA { get; set; } = string.Empty;
        public string EMPTERM { get; set; } = string.Empty;
        public string EMPIFAC { get; set; } = string.Empty;
        public string EMPFATI { get; set; } = string.Empty;
        public string EMPNLIF { get; set; } = string.Empty;
        public string EMPFABO { get; set; } = string.Empty;
        public string EMPFAME { get; set; } = string.Empty;
        public string EMPNTUR { get; set; } = string.Empty;
        public string EMPREGI { get; set; } = string.Empty;
        /// <summary>
        /// EMPREC1 to EMPREC6 form a second series of six doubles laid out like EMPIVA1 to EMPIVA6.
        /// A number n from 1 to 6 therefore names the pair EMPIVAn and EMPRECn.
        /// </summary>
        public double EMPREC1 { get; set; }
        public double EMPREC2 { get; set; }
        public double EMPREC3 { get; set; }
        public double EMPREC4 { get; set; }
        public double EMPREC5 { get; set; }
        public double EMPREC6 { get; set; }
        public string EmpCont { get; set; } = string.Empty;
        public string EMPDICO { get; set; } = string.Empty;
        public int EMPFAHO { get; set; }
        public string EMPSERF { get; set; } = string.Empty;
        public string EMPSERB { get; set; } = string.Empty;
        public string EMPEURO { get; set; } = string.Empty;
        public string EMPIMP1 { get; set; } = string.Empty;
        /// <summary>
        /// EMPFEAR starts as null like the other DateTime? properties here, and so does EMPFEOF
        /// further down.
        /// </summary>
        public DateTime? EMPFEAR { get; set; }
        public int EMPRECI { get; set; }
        public double EMPNFALB { get; set; }
        public int EMPNUPU { get; set; }
        public string EMPFOME { get; set; } = string.Empty;
        public int EMPIMME { get; set; }
        public int EMPPUBA { get; set; }
        public int EMPVEBA { get; set; }
        public double EMPPRMA { get; set; }
        public string EMPFOVE { get; set; } = string.Empty;
        public string EMPPORE { get; set; } = string.Empty;
        public DateTime? EMPFEOF { get; set; }
        public string EMPDIRE { get; set; } = string.Empty;
        public int EMPCALB { get; set; }
        public int EMPCFAC { get; set; }
        public string EMPTIC { get; set; } = string.Empty;
        public string EMPTIP { get; set; } = string.Empty;
        public int EMPPUNT { get; set; }
        public double EMPVEPU { get; set; }
        /// <summary>
        /// EMPCAJ1 to EMPCAJ4 are four strings that start empty, so an unset entry reads as an
        /// empty string rather than null. string.IsNullOrEmpty covers both the unset case and a
        /// later null assignment.
        /// </summary>
        public string EMPCAJ1 { get; set; } = string.Empty;
        public string EMPCAJ2 { get; set; } = string.Empty;
        public string EMPCAJ3 { get; set; } = string.Empty;
        public string EMPCAJ4 { get; set; } = string.Empty;
        public string EMPVISO { get; set; } = string.Empty;
        public int EMPNUDP { get; set; }
        public int EMPREFO { get; set; }
        public double EMPMAFO { get; set; }
        public double EMPFCPU { get; set; }
        public int EMPLENG { get; set; }
        public int EMPNPRE { get; set; }
        public string EMPCAJO { get; set; } = string.Empty;
        public string EMPPRBA { get; set; } = string.Empty;
        public int EmpTarifa { get; set; }
        public int EmpPuertoPayLink { get; set; }
        public string EMPBALA { get; set; } = string.Empty;
        public string EMPTIET { get; set; } = string.Empty;
        public string EMPETCA { get; set; } = string.Empty;
        public string EMPETFO { get; set; } = string.Empty;
        public string EMPOCCL { get; set; } = string.Empty;
        public string EMPIVAL { get; set; } = string.Empty;
        public string EMPIMP2 { get; set; } = string.Empty;
        public string EMPTCOP { get; set; } = string.Empty;
        public string EMPVERSION { get; set; } = string.Empty;
        public string EMPEVEN { get; set; } = string.Empty;
        public string EMPJERA { get; set; } = string.Empty;
        public string EMPUSUIMP { get; set; } = string.Empty;
        public string EMPPASIMP { get; set; } = string.Empty;
        public string EMPCARIMP { get; set; } = string.Empty;
        public string EMPUSUEXP { get; set; } = string.Empty;
        public string EMPPASEXP { get; set; } = string.Empty;
        public string EMPCAREXP { get; set; } = string.Empty;
        public string EMPNUMEXP { get; set; } = string.Empty;
        public string EMPNTIE { get; set; } = string.Empty;
        public string EMPDABA { get; set; } = string.Empty;
        public string EMPDIPU { get; set; } = string.Empty;
        public string EmpOpciones { get; set; } = string.Empty;
        public string EMPVIDEO { get; set; } = string.Empty;
        /// <summary>
        /// EnPuertoMail is an int with no range check here, so negative or very large values are
        /// stored exactly as given.
        /// </summary>
        public int EnPuertoMail { get; set; }
        public string EmpServidorSMTP { get; set; } = string.Empty;
        public string EmpCorreoOrigen { get; set; } = string.Empty;
        public string EmpDeQuien { get; set; } = string.Empty;
        public string EmpNombreTPV { get; set; } = string.Empty;
        public string EmpIPPayLink { get; set; } = string.Empty;
        public string EmpSNLector { get; set; } = string.Empty;
        /// <summary>
        /// EmpNrBono, NumVenta, NumMovimiento and NumMovimientoENTSAL are doubles. Whole numbers
        /// are exact only up to 9,007,199,254,740,992, and adding 1 to a value past that can leave
        /// it unchanged.
        /// </summary>
        public double EmpNrBono { get; set; }
        public double NumVenta { get; set; }
        public double NumMovimiento { get; set; }
        public int ClaveRegistro { get; set; }
        public double NumMovimientoENTSAL { get; set; }
        public double EmpcVales { get; set; }
        public string EnMailDestino { get; set; } = string.Empty;
        public string EmpPasswordMail { get; set; } = string.Empty;
        public string EnPieVale { get; set; } = string.Empty;
        public int EmpNrReserva { get; set; }
        public int EMPNUDC { get; set; }
        public int EMPNFPR { get; set; }
        public int EMPNFPRO { get; set; }
        public int EMPNFAC { get; set; }
        /// <summary>
        /// EMPPRME is a short, limited to -32768 to 32767. The other short fields in this block
        /// share that range: EMPREFR, EMPVERS, EMPNUSA, EMPNRIF, EMPNRRI, EMPNHAB and EMPGRSA.
        /// </summary>
        public short EMPPRME { get; set; }
        public int EMPLOCA { get; set; }
        public double EMPCAMB { get; set; }
        public double EMPBAUD { get; set; }
        public int EMPCAIN { get; set; }
        public int EMPCASL { get; set; }
        public int EMPNMES { get; set; }
        public int EMPVIHO { get; set; }
        public short EMPREFR { get; set; }
        public double EMPFCON { get; set; }
        public double EMPAMES { get; set; }
        public int EMPACER { get; set; }
        public int EMPBASE { get; set; }
        public int EMPMEMA { get; set; }
        public short EMPVERS { get; set; }
        public int EMPGIGA { get; set; }
        public int EMPTBOT { get; set; }
        public double EMPPORS { get; set; }
        public short EMPNUSA { get; set; }
        public int EMPMEMI { get; set; }
        public int EMPHOAC { get; set; }
        public short EMPNRIF { get; set; }
        public short EMPNRRI { get; set; }
        public short EMPNHAB { get; set; }
        public int EMPREMD { get; set; }
        public int EMPSOMI { get; set; }
        public short EMPGRSA { get; set; }
        public string EMPSERP { get; set; } = string.Empty;
        public string AppExterna { get; set; } = string.Empty;
        public string EnFTPOC { get; set; } = string.Empty;
        public string EnFTPUsuOC { get; set; } = string.Empty;
        public string EnFTPPassOC { get; set; } = string.Empty;
        public string EnURLTienda { get; set; } = string.Empty;
        public string ULTACTCLIENTES { get; set; } = string.Empty;
        public string EnCarpetaFTP { get; set; } = string.Empty;
        public string EmpGoCliId { get; set; } = string.Empty;
        public string EmpGoCliSe { get; set; } = string.Empty;
        public string EmpComElectronico { get; set; } = string.Empty;
        public string EMPIMCOCINA { get; set; } = string.Empty;
        /// <summary>
        /// EMPIMC1 to EMPIMC10 are ten strings beside EMPIMCOCINA, each starting empty. As with the
        /// other series, reaching the nth one by number needs an explicit mapping.
        /// </summary>
        public string EMPIMC1 { get; set; } = string.Empty;
        public string EMPIMC2 { get; set; } = string.Empty;
        public string EMPIMC3 { get; set; } = string.Empty;
        public string EMPIMC4 { get; set; } = string.Empty;
        public string EMPIMC5 { get; set; } = string.Empty;
        public string EMPIMC6 { get; set; } = string.Empty;
        public string EMPIMC7 { get; set; } = string.Empty;
        public string EMPIMC8 { get; set; } = string.Empty;
        public string EMPIMC9 { get; set; } = string.Empty;
        public string EMPIMC10 { get; set; } = string.Empty;
        public string EMPSERM { get; set; } = string.Empty;
        public string EMPSAP { get; set; } = string.Empty;
        public string EMPISER { get; set; } = string.Empty;
        /// <summary>
        /// VentaAnterior and EmpValCan are floats, which keep about seven significant digits. For
        /// example, 16777217 assigned to either is stored as 16777216.
        /// </summary>
        public float VentaAnterior { get; set; }
        public string EMPNOPR { get; set; } = string.Empty;
        public float EmpValCan { get; set; }
        /// <summary>
        /// idTama, idNotas, idAlergenos and idComb are ints that start at 0, so an unassigned one
        /// cannot be told apart from an explicit 0.
        /// </summary>
        public int idTama { get; set; }
        public int idNotas { get; set; }
        public int idAlergenos { get; set; }
        public string EMPACBO { get; set; } = string.Empty;
        public string EMPBANDE { get; set; } = string.Empty;
        public string EmpCont2 { get; set; } = string.Empty;
        public string EMPESPER { get; set; } = string.Empty;
        public string EMPPROPI { get; set; } = string.Empty;
        public string EmpCaWeb { get; set; } = string.Empty;
        /// <summary>
        /// ActNumAbono, ActLogo, Semaforo and ActLogoB are bools that start false. With no third
        /// state, unset and false read the same.
        /// </summary>
        public bool ActNumAbono { get; set; }
        public string Empemysql { get; set; } = string.Empty;
        public int idComb { get; set; }
        public bool ActLogo { get; set; }
        public string EmpLogo { get; set; } = string.Empty;
        public bool Semaforo { get; set; }
        /// <summary>
        /// nTurno differs from MesaModel.NTurno only in letter case. C# identifiers are
        /// case-sensitive, so any lookup by exact name treats them as two different names.
        /// </summary>
        public int nTurno { get; set; }
        public bool ActLogoB { get; set; }
        public string EmpLogoB { get; set; } = string.Empty;
        /// <summary>
        /// The final strings through EmpPie start as string.Empty like the rest. Calling Trim or
        /// reading Length on an unset one returns a result instead of throwing
        /// NullReferenceException.
        /// </summary>
        public string EmpnoLocal { get; set; } = string.Empty;
        public string EmpPropinas { get; set; } = string.Empty;
        public string EmpDocumentos { get; set; } = string.Empty;
        public string EmpCabecera { get; set; } = string.Empty;
        public string EmpPie { get; set; } = string.Empty;

    }
}
