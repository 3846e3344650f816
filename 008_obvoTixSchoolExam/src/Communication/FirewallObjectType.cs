/*
 * Distinguishes firewall objects scoped to one exam from global ones.
 */
using RestSharp;
using obvoTix.ServiceReferences;

namespace obvoTix.School.Exam.Communication
{
    enum FirewallObjectType {
        Exam,
        Global
    }
}
