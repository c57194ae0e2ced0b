CREATE INDEX idx_Casus     ON Casus   ( RefPatID    );
CREATE INDEX idx_Drug      ON Drug    ( DefModelID  );
CREATE INDEX idx_Model     ON Model   ( RefDrugID   );
CREATE INDEX idx_ModelDia  ON Model   ( RefModDiaID );
CREATE INDEX idx_ModelName ON Model   ( ModelName   );
CREATE INDEX idx_HashCode  ON Diagram ( HashCode    );
GO
