// Opens a ribbon dialog page; withSelection adds the selected list items' ids as &ids=1,2,3.
// The page closes the dialog with 1 (done), 0 (cancelled) or -1 (error) and a message.
function obvoTixActionCall(url, title, withSelection) {
    if (withSelection) {
        var ids = [], items = SP.ListOperation.Selection.getSelectedItems();
        for (var i = 0; i < items.length; i++) ids.push(items[i].id);
        url += (url.indexOf('?') < 0 ? '?' : '&') + 'ids=' + ids.join(',');
    }
    SP.UI.ModalDialog.showModalDialog({
        url: url, title: title,
        dialogReturnValueCallback: function (result, message) {
            if (message) alert(message);
            SP.UI.ModalDialog.RefreshPage(result);
        }
    });
}
