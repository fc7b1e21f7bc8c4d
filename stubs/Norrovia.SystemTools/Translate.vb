' Stand-in of the CMS host's translation tool (part of the CMS stand-in). Written in Visual Basic,
' which lets the class and its method share the name Translate as the adapters call it.
' No translations are configured here, so the text comes back as given.
Namespace SystemTools
    Public Class Translate
        Public Shared Function Translate(text As String) As String
            Return text
        End Function

        Public Shared Function Translate(text As String, placeholder As String, value As String) As String
            Return text.Replace(placeholder, value)
        End Function
    End Class
End Namespace
